/*
 * Shows the current patient's appointments as clickable history entries, newest first, and on a
 * click lists the files in that appointment's letters folder as buttons. The list is built once
 * when the control loads, after the interface texts are set up, and each click rebuilds the right
 * panel from the folder on disk.
 */
using P7DataCenter;
using P7DataCenter.CustomClasses;
using P7DataCenter.Filters;
using PodosatControls;
using PodosatControls.SecondaryControls.AppointmentHistory;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValteTo
{
    public partial class ucMain : UserControl
    {
        public ucMain()
        {
            InitializeComponent();
        }

        private void textControl1_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MultiLanguageHelper.InitialiseUserInterface(Layoutroot, "AppointmentHistory");

            LoadAppointments();
        }

        private void LoadAppointments()
        {
            List<AppointmentVM> appointments = PodosatDataProvider.GetAppointments(new AppointmentFilter()
            {
                PatientId = Tools.CurrentPatient.Pati_ID
            });

            // Nothing clears spHistory first, so each call appends another full set of entries.
            foreach (AppointmentVM appointment in appointments.OrderByDescending(a => a.Appo_StartDate))
            {
                HistoryPresenter hp = new HistoryPresenter(appointment);
                hp.Click += Hp_Click;
                spHistory.Children.Add(hp);
            }
        }

        private void Hp_Click(object sender)
        {
            string appo_id = (sender as HistoryPresenter).CurrentAppointment.Appo_ID;
            // For patient "P1" and appointment "A7" this gives PatientsRoot + "P1\Courriers\A7",
            // with no separator added after PatientsRoot.
            string folderpath = Tools.PatientsRoot + Tools.CurrentPatient.Pati_ID + "\\Courriers\\" + appo_id;
            // The right-hand panel is emptied on each click and gets one entry per letter, opened with
            // the system's default program.
            StackPanel spLetters = new StackPanel();
            brdRight.Child = spLetters;
            // A missing folder leaves the new panel empty rather than throwing.
            if (Directory.Exists(folderpath))
            {
                foreach (string file in Directory.GetFiles(folderpath))
                {
                    Button btnLetter = new Button() { Content = Path.GetFileName(file) };
                    // The foreach variable is captured once per iteration, so each button opens
                    // its own file.
                    btnLetter.Click += (s, e) => Process.Start(file);
                    spLetters.Children.Add(btnLetter);
                }
            }
        }
    }
}
