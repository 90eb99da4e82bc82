// Stand-in of Telerik's RadGridView (not the real suite), written from its callers: a WPF DataGrid with the
// members CallaTia's MainWindow uses.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        // The caller hands on its list typed as object.
        public new object ItemsSource
        {
            get { return base.ItemsSource; }
            set { base.ItemsSource = (IEnumerable)value; }
        }

        // The stand-in has no group panel: the setting is kept only.
        public bool ShowGroupPanel { get; set; }

        public Visibility RowIndicatorVisibility
        {
            get { return HeadersVisibility.HasFlag(DataGridHeadersVisibility.Row) ? Visibility.Visible : Visibility.Collapsed; }
            set { HeadersVisibility = value == Visibility.Visible ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.Column; }
        }

        // Busy is shown by the wait cursor over the grid.
        public bool IsBusy
        {
            get { return Cursor == Cursors.Wait; }
            set { Cursor = value ? Cursors.Wait : null; }
        }

        // Refreshes once the caller is done: MainWindow calls it while it walks Items.
        public void Rebind()
        {
            Dispatcher.BeginInvoke(new Action(Items.Refresh));
        }
    }

    public class GridViewDataColumn : DataGridTemplateColumn
    {
        public System.Windows.Data.Binding DataMemberBinding { get; set; }

        public bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        // A column with no cell template shows its bound value as text.
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate == null && DataMemberBinding != null)
            {
                TextBlock text = new TextBlock();
                text.SetBinding(TextBlock.TextProperty, DataMemberBinding);
                return text;
            }
            return base.GenerateElement(cell, dataItem);
        }
    }
}
