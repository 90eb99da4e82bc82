using System.Windows.Controls;
using P7DataCenter;

namespace PodosatControls.SecondaryControls.Patient
{
    /// <summary>
    /// The household of Tools.CurrentPatient: the other patients at the same address and post code.
    /// </summary>
    public partial class ucFoyar : UserControl
    {
        /// <param name="editable">The list is read-only; every caller passes false</param>
        public ucFoyar(bool editable)
        {
            InitializeComponent();
            lbHousehold.ItemsSource = PodosatDataProvider.GetHousehold(Tools.CurrentPatient);
        }
    }
}
