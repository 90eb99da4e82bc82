using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using P7DataCenter;
using PodosatControls;

namespace NorbeTro
{
    /// <summary>
    /// Main window of the patient program: the patients list, and the patient view that PatientEdit fills.
    /// </summary>
    public partial class PatientsMain : Window
    {
        /// <summary>
        /// List shows the patients list, Edit hosts the patient view.
        /// </summary>
        public enum Mode { List, Edit }

        /// <summary>
        /// Tab the patient view opens on. -1 keeps the tab chosen by the XAML.
        /// </summary>
        private int selectedTab = -1;

        public PatientsMain()
        {
            InitializeComponent();
            // The session comes from App.config: the practitioner, the user's language, the admin profile and its edit mode.
            Tools.MainWindow = this;
            Tools.CurrentLanguage = ConfigurationManager.AppSettings["Language"];
            Tools.AdminProfilID = ConfigurationManager.AppSettings["AdminProfilID"];
            Tools.ProfilEditMode = ConfigurationManager.AppSettings["ProfilEditMode"] == "true";
            Tools.CurrentPrat = PodosatDataProvider.GetPractitionerByID(ConfigurationManager.AppSettings["PractitionerID"]);
            LoadPatients();
        }

        /// <summary>
        /// Edit shows the patient view of Tools.CurrentPatient on the remembered tab.
        /// </summary>
        public Mode CurrentMode
        {
            get { return ccPatient.Content == null ? Mode.List : Mode.Edit; }
            set
            {
                if (value == Mode.Edit)
                {
                    ShowPatientView(new PatientEdit(Tools.CurrentPatient, selectedTab));
                }
                else
                {
                    ccPatient.Content = null;
                    ccPatient.Visibility = Visibility.Collapsed;
                    lstPatients.Visibility = Visibility.Visible;
                }
            }
        }

        public void LoadPatients()
        {
            lstPatients.ItemsSource = PodosatDataProvider.GetPatients();
        }

        /// <summary>
        /// Selects the patient in the list and makes it the current patient.
        /// </summary>
        public void SelectPatient(string patientId)
        {
            lstPatients.SelectedItem = (lstPatients.ItemsSource as List<Patient>).FirstOrDefault(patient => patient.Pati_ID == patientId);
            Tools.CurrentPatient = lstPatients.SelectedItem as Patient;
        }

        /// <summary>
        /// Remembers the tab for the next patient view and selects it in the one shown.
        /// </summary>
        public void SetSelectedTabOfPatientView(int tabIndex)
        {
            selectedTab = tabIndex;
            if (ccPatient.Content is PatientEdit patientEdit)
                patientEdit.tcTabs.SelectedIndex = tabIndex;
        }

        private void ShowPatientView(PatientEdit patientEdit)
        {
            ccPatient.Content = patientEdit;
            lstPatients.Visibility = Visibility.Collapsed;
            ccPatient.Visibility = Visibility.Visible;
        }

        private void btnPatientsList_Click(object sender, RoutedEventArgs e)
        {
            CurrentMode = Mode.List;
        }

        private void btnNewPatient_Click(object sender, RoutedEventArgs e)
        {
            // A new patient has no current patient until it is saved.
            Tools.CurrentPatient = null;
            ShowPatientView(new PatientEdit(null));
        }

        private void btnOpenPatient_Click(object sender, RoutedEventArgs e)
        {
            if (lstPatients.SelectedItem != null)
            {
                Tools.CurrentPatient = lstPatients.SelectedItem as Patient;
                CurrentMode = Mode.Edit;
            }
        }
    }
}
