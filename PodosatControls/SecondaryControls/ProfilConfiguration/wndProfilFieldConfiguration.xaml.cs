/*
 * Loads the profile's rights for one field into three check boxes, or defaults when none are
 * stored, and writes them back on Valider. The found entry itself is changed and passed to
 * SaveProfilRight, so whatever else it holds goes with it. Cancel closes without saving.
 */
using System.Linq;
using System.Windows;
using P7DataCenter;

namespace PodosatControls.SecondaryControls.ProfilConfiguration
{
    /// <summary>
    /// Edits the rights (visible, editable, required) of one field or section for the current
    /// practitioner's profile. A field without rights is visible and editable.
    /// </summary>
    public partial class wndProfilFieldConfiguration : Window
    {
        private ProfilFieldConfiguration conf;

        public wndProfilFieldConfiguration(string fieldName)
        {
            InitializeComponent();
            tbFieldName.Text = fieldName;
            conf = PodosatDataProvider.GetProfilRights(Tools.CurrentPrat.Prac_ProfilID).FirstOrDefault(ro => ro.Conf_FieldName == fieldName)
                ?? new ProfilFieldConfiguration() { Conf_FieldName = fieldName, Conf_View = true, Conf_Edit = true, Conf_Required = false };
            // A stored null counts as granted for view and edit and as not required, the same as
            // the defaults.
            chkView.IsChecked = conf.Conf_View != false;
            chkEdit.IsChecked = conf.Conf_Edit != false;
            chkRequired.IsChecked = conf.Conf_Required == true;
        }

        private void btnValidate_Click(object sender, RoutedEventArgs e)
        {
            conf.Conf_View = chkView.IsChecked == true;
            conf.Conf_Edit = chkEdit.IsChecked == true;
            conf.Conf_Required = chkRequired.IsChecked == true;
            PodosatDataProvider.SaveProfilRight(Tools.CurrentPrat.Prac_ProfilID, conf);
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
