using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace PodosatControls.SecondaryControls.Patient
{
    /// <summary>
    /// The files of Tools.CurrentPatient's folder (Tools.PatientsRoot + Pati_ID) and its subfolders,
    /// shown by their path in that folder. A double-click opens one.
    /// </summary>
    public partial class PatientDocuments : UserControl
    {
        private string folder;

        /// <param name="editable">The list is read-only; every caller passes false</param>
        public PatientDocuments(bool editable)
        {
            InitializeComponent();
            folder = Path.Combine(Tools.PatientsRoot, Tools.CurrentPatient.Pati_ID);
            if (Directory.Exists(folder))
                lbDocuments.ItemsSource = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f).ToList();
        }

        private void lbDocuments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lbDocuments.SelectedItem != null)
                Process.Start(Path.Combine(folder, (string)lbDocuments.SelectedItem));
        }
    }
}
