using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanbeTo.UserInterface
{
    // One panel of the report menu: a header that opens the panel and a list of check boxes. The panels of the menu
    // behave like an accordion: the page closes the others when one raises Activated.
    public abstract class MenuPanel : UserControl
    {
        private readonly Expander expander = new Expander();
        private readonly StackPanel items = new StackPanel();
        private bool settingActive;

        protected MenuPanel(string header)
        {
            expander.Header = header;
            expander.Content = items;
            expander.Margin = new Thickness(5);
            expander.Expanded += Expander_Expanded;
            Content = expander;
        }

        // Raised when the user opens the panel.
        public event Action<object> Activated;

        public bool Active
        {
            get { return expander.IsExpanded; }
            set
            {
                settingActive = true;
                expander.IsExpanded = value;
                settingActive = false;
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (!settingActive)
                Activated?.Invoke(this);
        }

        protected void AddItem(string caption, object item)
        {
            CheckBox check = new CheckBox { Content = caption, Tag = item, Margin = new Thickness(5, 2, 5, 2) };
            check.Click += Check_Click;
            items.Children.Add(check);
        }

        private void Check_Click(object sender, RoutedEventArgs e)
        {
            OnSelectionChanged(items.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => c.Tag).ToList());
        }

        // Hands on the checked items, in list order.
        protected abstract void OnSelectionChanged(List<object> checkedItems);
    }
}
