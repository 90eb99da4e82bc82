// Stand-in of Telerik's print settings (not the real suite), written from their callers. The stand-in prints
// natively through WPF at the document's size (PrintMode.Native, PrintScaling.None) only.
namespace Telerik.Windows.Documents.UI
{
    public enum PrintMode
    {
        Native
    }

    public enum PrintScaling
    {
        None
    }

    public class PrintSettings
    {
        public string DocumentName { get; set; }

        public PrintMode PrintMode { get; set; }

        public PrintScaling PrintScaling { get; set; }

        public bool UseDefaultPrinter { get; set; }
    }
}
