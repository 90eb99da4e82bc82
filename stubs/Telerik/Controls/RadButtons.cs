// Stand-in of Telerik's RadToggleButton, RadRadioButton and RadComboBox (not the real suite), written from
// their callers: the WPF controls under Telerik's names.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    public class RadToggleButton : ToggleButton
    {
    }

    public class RadRadioButton : RadioButton
    {
    }

    public class RadComboBox : ComboBox
    {
    }
}
