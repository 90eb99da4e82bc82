/*
 * Fills a MenuPanel with the default report templates from PodosatDataProvider, each shown by its
 * name. It republishes the panel's checked items as a list of strings through SelectionChanged. If
 * loading throws, the error is logged and the panel keeps only the items added before the failure.
 */
using P7DataCenter;
using PodosatLogManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanbeTo.UserInterface
{
    // The default report templates; the selection is their module codes.
    public class ContentList : MenuPanel
    {
        public ContentList() : base("Comptes rendus")
        {
            try
            {
                foreach (ZalsatiaReportTemplates template in PodosatDataProvider.GetDefaultTemplates())
                {
                    AddItem(template.Temp_Name, template.Temp_ModulCode);
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "ContentList");
            }
        }

        public event Action<object, List<string>> SelectionChanged;

        protected override void OnSelectionChanged(List<object> checkedItems)
        {
            SelectionChanged?.Invoke(this, checkedItems.Cast<string>().ToList());
        }
    }
}
