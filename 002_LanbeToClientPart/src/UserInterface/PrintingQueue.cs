/*
 * Fills a MenuPanel with the queued prints of PodosatControls.Tools.CurrentPatient. Each item
 * carries the whole PrintingQueueVM, and SelectionChanged republishes the checked items as that
 * type. A load error is logged, and the panel keeps only the items added before it.
 */
using P7DataCenter.ReportDtos;
using PodosatLogManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanbeTo.UserInterface
{
    // The comparison prints queued for the current patient; the selection is the queue items.
    public class PrintingQueue : MenuPanel
    {
        public PrintingQueue() : base("File d'impression")
        {
            try
            {
                foreach (PrintingQueueVM item in P7DataCenter.PodosatDataProvider.GetPrintingQueue(PodosatControls.Tools.CurrentPatient.Pati_ID))
                {
                    // Caption comes from a LEFT JOIN on the template table, so it is null for a
                    // queue item whose code has no matching "-compare" template.
                    AddItem(item.Caption, item);
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "PrintingQueue");
            }
        }

        public event Action<object, List<PrintingQueueVM>> SelectionChanged;

        protected override void OnSelectionChanged(List<object> checkedItems)
        {
            SelectionChanged?.Invoke(this, checkedItems.Cast<PrintingQueueVM>().ToList());
        }
    }
}
