using System.Windows;

namespace PodosatControls.SecondaryControls
{
    /// <summary>
    /// Edits the captions of a family (the items of a list) in the user's language.
    /// </summary>
    public partial class wndCaptionEditor : Window
    {
        public string Family { get; set; }

        public wndCaptionEditor(string family)
        {
            InitializeComponent();
            Family = family;
            ucCaptions.Load(family);
        }

        private void btnValidate_Click(object sender, RoutedEventArgs e)
        {
            ucCaptions.Save();
            DialogResult = true;
        }
    }
}
