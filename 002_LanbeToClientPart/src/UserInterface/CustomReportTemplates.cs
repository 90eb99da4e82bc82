/*
 * Fills a MenuPanel with the report templates of the practitioner held in
 * PodosatControls.Tools.CurrentPrat, each shown by its name, and republishes the checked items as
 * strings through SelectionChanged. The query runs once, in the constructor, so a template created
 * later appears only in a newly built panel.
 */
using P7DataCenter;
using PodosatLogManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanbeTo.UserInterface
{
    // The current practitioner's own report templates; the selection is their ids.
    public class CustomReportTemplates : MenuPanel
    {
        public CustomReportTemplates() : base("Modèles personnels")
        {
            try
            {
                // A null CurrentPrat throws here, and the catch below only logs it, so the panel
                // stays empty.
                foreach (ZalsatiaReportTemplates template in PodosatDataProvider.GetCustomTemplates(PodosatControls.Tools.CurrentPrat.Prac_ID))
                {
                    AddItem(template.Temp_Name, template.Temp_ID);
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "CustomReportTemplates");
            }
        }

        public event Action<object, List<string>> SelectionChanged;

        protected override void OnSelectionChanged(List<object> checkedItems)
        {
            SelectionChanged?.Invoke(this, checkedItems.Cast<string>().ToList());
        }
    }
}
