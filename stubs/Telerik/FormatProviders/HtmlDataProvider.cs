// Stand-in of Telerik's HtmlDataProvider (not the real suite), written from its caller
// (ReportingMainPage.xaml): an element that draws nothing, bound to the box it serves through its RichTextBox
// dependency property.
using System.Windows;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Documents.FormatProviders.Html
{
    public class HtmlDataProvider : FrameworkElement
    {
        public static readonly DependencyProperty RichTextBoxProperty =
            DependencyProperty.Register("RichTextBox", typeof(RadRichTextBox), typeof(HtmlDataProvider));

        public RadRichTextBox RichTextBox
        {
            get { return (RadRichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }
    }
}
