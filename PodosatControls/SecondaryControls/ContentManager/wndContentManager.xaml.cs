using System.Windows;
using System.Windows.Controls;

namespace PodosatControls.SecondaryControls.ContentManager
{
    /// <summary>
    /// Edits the captions of the family that fills a combo box; the caller refills the combo box
    /// when the window closes.
    /// </summary>
    public partial class wndContentManager : Window
    {
        public ComboBox CurrentCombobox { get; set; }
        public string CurrentFamily { get; set; }

        public wndContentManager(string family, ComboBox combo)
        {
            InitializeComponent();
            CurrentFamily = family;
            CurrentCombobox = combo;
            ucCaptions.Load(family);
        }

        private void btnValidate_Click(object sender, RoutedEventArgs e)
        {
            ucCaptions.Save();
            DialogResult = true;
        }
    }
}
