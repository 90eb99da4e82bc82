using System.Collections.ObjectModel;
using System.Windows.Controls;
using P7DataCenter;
using P7DataCenter.Models;

namespace PodosatControls.SecondaryControls
{
    /// <summary>
    /// The captions of one family in the user's language, editable, with a new row at the end.
    /// Used by the caption editor and the content manager.
    /// </summary>
    internal partial class ucCaptionList : UserControl
    {
        private string family;
        private ObservableCollection<CaptionVM> captions;

        public ucCaptionList()
        {
            InitializeComponent();
        }

        public void Load(string family)
        {
            this.family = family;
            captions = new ObservableCollection<CaptionVM>(PodosatDataProvider.GetCaptionsByFamily(Tools.CurrentLanguage, family));
            dgCaptions.ItemsSource = captions;
        }

        /// <summary>
        /// Saves every caption. A new row gets its code from its text: "Course à pied" gives
        /// "course-a-pied".
        /// </summary>
        public void Save()
        {
            dgCaptions.CommitEdit(DataGridEditingUnit.Row, true);
            foreach (CaptionVM c in captions)
            {
                if (string.IsNullOrWhiteSpace(c.Caption))
                    continue;
                if (string.IsNullOrEmpty(c.Code))
                    c.Code = Tools.RemoveAccents(c.Caption.Trim()).ToLowerInvariant().Replace(' ', '-');
                PodosatDataProvider.SaveCaption(family, c.Code, Tools.CurrentLanguage, c.Caption);
            }
        }
    }
}
