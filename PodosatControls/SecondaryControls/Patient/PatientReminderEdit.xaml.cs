using System.Windows.Controls;
using P7DataCenter;

namespace PodosatControls.SecondaryControls.Patient
{
    /// <summary>
    /// Edits a new reminder. CurrentReminder is set once CanSaveReminder has accepted the input.
    /// </summary>
    public partial class PatientReminderEdit : UserControl
    {
        public Reminder CurrentReminder { get; private set; }

        public PatientReminderEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A reminder needs a date and a text; a missing one is outlined.
        /// </summary>
        public bool CanSaveReminder()
        {
            dtDate.BorderBrush = dtDate.SelectedDate == null ? Tools.BorderActiveBrush : Tools.ControlBorderBrush;
            txtText.BorderBrush = txtText.Text.Trim().Length == 0 ? Tools.BorderActiveBrush : Tools.ControlBorderBrush;
            if (dtDate.SelectedDate == null || txtText.Text.Trim().Length == 0)
                return false;

            CurrentReminder = new Reminder() { Remi_Date = dtDate.SelectedDate, Remi_Text = txtText.Text.Trim() };
            return true;
        }
    }
}
