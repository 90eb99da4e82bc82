using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using P7DataCenter;
using P7DataCenter.Models;

namespace PodosatControls
{
    /// <summary>
    /// Texts of the screens in the user's language, from the captions of the database.
    /// </summary>
    public static class MultiLanguageHelper
    {
        /// <summary>
        /// Sets the texts of the elements under root from the captions of the screen's family in
        /// Tools.CurrentLanguage. The caption code is the element's Uid, or its name when it has no
        /// Uid. A text block gets its Text, a tab or a group box its Header, a button or a label its
        /// Content; any other control (an input) keeps its label in its Uid, which then holds the caption, and an
        /// input in a grid shows that Uid in a text block above it. Images are left alone (their Uid is a section key).
        /// </summary>
        /// <param name="root">Root of the screen</param>
        /// <param name="screen">Caption family of the screen</param>
        public static void InitialiseUserInterface(FrameworkElement root, string screen)
        {
            Dictionary<string, string> captions = new Dictionary<string, string>();
            foreach (CaptionVM c in PodosatDataProvider.GetCaptionsByFamily(Tools.CurrentLanguage, screen))
                captions[c.Code] = c.Caption;
            SetTexts(root, captions);
        }

        private static void SetTexts(DependencyObject element, Dictionary<string, string> captions)
        {
            if (element is FrameworkElement fe && !(element is Image))
            {
                string key = string.IsNullOrEmpty(fe.Uid) ? fe.Name : fe.Uid;
                bool input = fe is Control && !(fe is HeaderedContentControl)
                    && !(fe is ContentControl content && (content.Content == null || content.Content is string));
                string caption;
                if (!string.IsNullOrEmpty(key) && captions.TryGetValue(key, out caption))
                {
                    if (fe is TextBlock tb)
                        tb.Text = caption;
                    else if (fe is HeaderedContentControl hcc)
                        hcc.Header = caption;
                    else if (fe is ContentControl cc && (cc.Content == null || cc.Content is string))
                        cc.Content = caption;
                    else if (input)
                        fe.Uid = caption;
                }
                if (input && !string.IsNullOrEmpty(fe.Uid) && fe.Parent is Grid grid)
                    AddLabel(fe, grid);
            }

            foreach (object child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>().ToList())
                SetTexts((DependencyObject)child, captions);
        }

        // The label of an input, added once: a text block bound to the input's Uid (so texts written
        // there later show too) and to its visibility, in its cell, at the top, at its left margin.
        private static void AddLabel(FrameworkElement input, Grid grid)
        {
            if (grid.Children.OfType<TextBlock>().Any(text => text.Tag == input))
                return;
            TextBlock label = new TextBlock() { Tag = input, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(input.Margin.Left, 0, 0, 0) };
            label.SetBinding(TextBlock.TextProperty, new Binding("Uid") { Source = input });
            label.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = input });
            Grid.SetRow(label, Grid.GetRow(input));
            Grid.SetColumn(label, Grid.GetColumn(input));
            Grid.SetRowSpan(label, Grid.GetRowSpan(input));
            Grid.SetColumnSpan(label, Grid.GetColumnSpan(input));
            grid.Children.Add(label);
        }

        /// <summary>
        /// Fills the combo box with the captions of the family (CaptionVM items, SelectedValuePath
        /// "Code"), with an empty item first when asked, and selects selectedCode, or the first item
        /// when the list has no such code.
        /// </summary>
        /// <param name="cmb">Combo box</param>
        /// <param name="family">Caption family</param>
        /// <param name="selectedCode">Code to select</param>
        /// <param name="addEmpty">Adds an empty item (code "") first</param>
        /// <param name="second">Every caller passes false; nothing here depends on it</param>
        public static void FillCombobox(ComboBox cmb, string family, string selectedCode, bool addEmpty, bool second)
        {
            List<CaptionVM> items = PodosatDataProvider.GetCaptionsByFamily(Tools.CurrentLanguage, family);
            if (addEmpty)
                items.Insert(0, new CaptionVM() { Code = "", Caption = "" });

            cmb.DisplayMemberPath = "Caption";
            cmb.SelectedValuePath = "Code";
            cmb.ItemsSource = items;

            CaptionVM selected = items.FirstOrDefault(ro => ro.Code == selectedCode);
            if (selected != null)
                cmb.SelectedItem = selected;
            else if (items.Count > 0)
                cmb.SelectedIndex = 0;
        }
    }
}
