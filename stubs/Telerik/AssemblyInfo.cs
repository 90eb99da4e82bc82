// Stand-in of Telerik UI for WPF (not the real suite), written from its callers in 001_CallaTia and
// 002_LanbeToClientPart: the XAML namespace of the suite maps to the namespaces of the elements the XAML names.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Documents.FormatProviders.Html")]
