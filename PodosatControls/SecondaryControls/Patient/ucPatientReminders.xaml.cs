/*
 * Lists the patient's stored reminders as PatientReminderView rows and hosts at most one
 * PatientReminderEdit in grdNewReminder. The editor field is the shared state:
 * btnNewReminder_Click creates it only while it is null. CloseEditor, reached from validation,
 * cancellation or locking, removes it and sets it back to null. On validation the whole shown
 * list, old and new reminders, is written at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using P7DataCenter;

namespace PodosatControls.SecondaryControls.Patient
{
    /// <summary>
    /// The patient's reminders. A new reminder is written as soon as it is validated. The list is
    /// read-only while LockedBy is not empty.
    /// </summary>
    public partial class ucPatientReminders : UserControl
    {
        private string patientId;
        private PatientReminderEdit editor;

        public ucPatientReminders(string patientId)
        {
            InitializeComponent();
            this.patientId = patientId;
            foreach (Reminder rem in PodosatDataProvider.GetRemindersOfPatient(patientId))
                spReminders.Children.Add(new PatientReminderView(rem));
        }

        /// <summary>
        /// Text telling who holds the consultation; empty when nobody else does.
        /// </summary>
        public string LockedBy
        {
            get { return tbLockedBy.Text; }
            set
            {
                bool locked = !string.IsNullOrEmpty(value);
                tbLockedBy.Text = value;
                btnNewReminder.Visibility = locked ? Visibility.Collapsed : Visibility.Visible;
                // Locking closes an open editor and drops its unsaved input.
                if (locked)
                    CloseEditor();
            }
        }

        private void btnNewReminder_Click(object sender, RoutedEventArgs e)
        {
            if (!Tools.OptionAvailable(5))
            {
                Tools.ShowVersionMessageBox();
                return;
            }
            // A second click while an editor is open does nothing, which keeps it to one editor.
            if (editor != null)
                return;
            editor = new PatientReminderEdit();
            grdNewReminder.Children.Add(editor);
            grdNewReminder.Visibility = Visibility.Visible;
        }

        private void btnValidate_Click(object sender, RoutedEventArgs e)
        {
            // When the input is refused, the editor stays open with the missing fields outlined.
            if (!editor.CanSaveReminder())
                return;
            spReminders.Children.Add(new PatientReminderView(editor.CurrentReminder));
            CloseEditor();
            // Every row is sent in display order, the stored ones and the new one, together with
            // the current practitioner's id.
            List<Reminder> reminders = spReminders.Children.OfType<PatientReminderView>().Select(ro => ro.CurrentReminder).ToList();
            PodosatDataProvider.AssociateReminders(patientId, reminders, Tools.CurrentPrat.Prac_ID);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseEditor();
        }

        private void CloseEditor()
        {
            if (editor != null)
                grdNewReminder.Children.Remove(editor);
            editor = null;
            grdNewReminder.Visibility = Visibility.Collapsed;
        }
    }
}
