using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace LanbeTo.Classes
{
    public static class PrintingTools
    {
        // Spell checking of the report box in the user's language (WPF's own dictionaries: fr, en, de, es).
        public static void LoadDictionary(RadRichTextBox box)
        {
            box.Language = XmlLanguage.GetLanguage(PodosatControls.Tools.CurrentLanguage);
            SpellCheck.SetIsEnabled(box, true);
        }
    }
}
