using System.Windows.Controls;
using P7DataCenter;

namespace PodosatControls.SecondaryControls.Prescriber
{
    /// <summary>
    /// One member of the patient's medical team: the prescriber, his role (caption family
    /// "Pres_Type") and whether he is the main doctor.
    /// </summary>
    public partial class AddPrescriber : UserControl
    {
        /// <summary>
        /// An empty row.
        /// </summary>
        public AddPrescriber()
        {
            InitializeComponent();
            cmbPrescriber.ItemsSource = PodosatDataProvider.GetPrescribers();
            MultiLanguageHelper.FillCombobox(cmbType, "Pres_Type", "", true, false);
        }

        /// <summary>
        /// A member of the team.
        /// </summary>
        public AddPrescriber(string prescriberId, string typeCode, bool mainDoctor) : this()
        {
            cmbPrescriber.SelectedValue = prescriberId;
            cmbType.SelectedValue = typeCode;
            chkMainDoctor.IsChecked = mainDoctor;
        }

        /// <summary>
        /// The chosen prescriber with the chosen role; null while none is chosen.
        /// </summary>
        public VPrescriber CurrentPrescriber
        {
            get
            {
                VPrescriber pres = cmbPrescriber.SelectedItem as VPrescriber;
                if (pres != null)
                    pres.Pres_TypeCode = cmbType.SelectedValue as string;
                return pres;
            }
        }

        public bool MainDoctor
        {
            get { return chkMainDoctor.IsChecked == true; }
        }
    }
}
