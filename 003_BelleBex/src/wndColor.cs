/*
 * Builds a dialog with a ColorPicker that lists every named WPF colour as a swatch with its name,
 * above Valider and Annuler buttons. The picker is exposed as the public field cpColor, whose
 * SelectedColor gives or sets the choice. ColorPicker remembers the last colour assigned, so it
 * still answers when that colour is not in the list or nothing is selected.
 */
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BelleBex
{
    //Choix de la couleur du dessin
    public class wndColor : Window
    {
        public ColorPicker cpColor = new ColorPicker();

        public wndColor()
        {
            Title = "Couleur";
            Width = 260;
            Height = 400;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Button btnOk = new Button { Content = "Valider", Width = 75, Margin = new Thickness(4), IsDefault = true };
            // Setting DialogResult to true closes a window opened with ShowDialog and makes that
            // call return true. Annuler relies on IsCancel, which closes the dialog with false.
            btnOk.Click += (s, e) => DialogResult = true;
            Button btnCancel = new Button { Content = "Annuler", Width = 75, Margin = new Thickness(4), IsCancel = true };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnOk);
            buttons.Children.Add(btnCancel);
            // The buttons are added to the DockPanel first and docked at the bottom, so the
            // picker, added last, fills the remaining space.
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel panel = new DockPanel { Margin = new Thickness(8) };
            panel.Children.Add(buttons);
            panel.Children.Add(cpColor);
            Content = panel;
        }
    }

    //Liste des couleurs nommées
    public class ColorPicker : ListBox
    {
        private Color color = Colors.Black;

        public ColorPicker()
        {
            // Reads every static property of Colors through reflection. GetValue takes null
            // because the properties are static, and each value is a Color stored in the item's
            // Tag.
            foreach (PropertyInfo property in typeof(Colors).GetProperties())
            {
                Color c = (Color)property.GetValue(null);
                StackPanel item = new StackPanel { Orientation = Orientation.Horizontal };
                item.Children.Add(new Rectangle { Width = 30, Height = 14, Fill = new SolidColorBrush(c), Stroke = Brushes.Gray, Margin = new Thickness(0, 0, 6, 0) });
                item.Children.Add(new TextBlock { Text = property.Name });
                Items.Add(new ListBoxItem { Content = item, Tag = c });
            }
        }

        public Color SelectedColor
        {
            // With nothing selected the getter falls back to the field, which starts as black. For
            // example, setting a colour that matches no named colour clears the selection, and the
            // getter then returns that colour.
            get { return SelectedItem != null ? (Color)((ListBoxItem)SelectedItem).Tag : color; }
            set
            {
                color = value;
                // Items are matched by exact colour value, so when two names share a value, such
                // as Aqua and Cyan, the first one in the list is selected.
                SelectedItem = Items.Cast<ListBoxItem>().FirstOrDefault(i => (Color)i.Tag == value);
                if (SelectedItem != null)
                    ScrollIntoView(SelectedItem);
            }
        }
    }
}
