using System.Windows.Controls;

namespace PodosatControls.SecondaryControls.Patient
{
    /// <summary>
    /// One more insole of the patient: the insole (caption family "Template") and its shoe size.
    /// </summary>
    public partial class ucAssociatedTemplates : UserControl
    {
        /// <summary>
        /// Occurs when the user changes the insole or the size.
        /// </summary>
        public event NeedsRefreshEventHandler NeedsRefresh;

        public ucAssociatedTemplates(string templateCode, double? shoeNumber)
        {
            InitializeComponent();
            MultiLanguageHelper.FillCombobox(cmbTemplate, "Template", templateCode, true, false);
            nuShoeNumber.Value = shoeNumber;
            // Attached after the first values, so only the user's changes raise NeedsRefresh.
            cmbTemplate.SelectionChanged += (s, e) => NeedsRefresh?.Invoke(this);
            nuShoeNumber.ValueChanged += () => NeedsRefresh?.Invoke(this);
        }

        /// <summary>
        /// Code of the chosen insole ("" for the empty item).
        /// </summary>
        public string TemplateCode
        {
            get { return cmbTemplate.SelectedValue as string; }
        }

        public double? ShoeNumber
        {
            get { return nuShoeNumber.Value; }
        }

        /// <summary>
        /// Handler of NeedsRefresh.
        /// </summary>
        public delegate void NeedsRefreshEventHandler(object sender);
    }
}
