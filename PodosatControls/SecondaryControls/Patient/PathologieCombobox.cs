using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using P7DataCenter;

namespace PodosatControls.SecondaryControls.Patient
{
    /// <summary>
    /// Picks one pathology. Path_ID is "none" (the empty item) or "" when nothing is chosen.
    /// </summary>
    public class PathologieCombobox : ComboBox
    {
        /// <param name="isFirstRow">true for the first row of a new list; the rows behave the same</param>
        public PathologieCombobox(bool isFirstRow)
        {
            MinWidth = 150;
            Margin = new Thickness(5);
            DisplayMemberPath = "Path_Name";
            SelectedValuePath = "Path_ID";
            List<Pathology> items = PodosatDataProvider.GetPathologies();
            items.Insert(0, new Pathology() { Path_ID = "none", Path_Name = "" });
            ItemsSource = items;
        }

        public string Path_ID
        {
            get { return SelectedValue as string ?? ""; }
            set { SelectedValue = value; }
        }
    }
}
