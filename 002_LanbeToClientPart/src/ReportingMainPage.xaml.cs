/*
 * Builds a printable report in a rich-text editor from stored report templates, then lets the user
 * print it or save it as PDF or Word, optionally mailing the saved file. With no printing code,
 * the page shows three selection panels, and every selection change rebuilds the whole document
 * from the current three lists. With a printing code, the panels are hidden and a fixed list of
 * report codes is rendered once on load. FillReportContent fetches templates and writes each
 * template's rows into the last section of the document, adding a page-break section between
 * reports. AddHeader and AddFooter build a separate document from practitioner-level static
 * content and attach it to the first section.
 */
using LanbeTo.Classes;
using LanbeTo.UserInterface;
using P7DataCenter;
using P7DataCenter.Models;
using P7DataCenter.ReportDtos;
using PodosatControls;
using PodosatControls.SecondaryControls;
using PodosatLogManager;
using Telerik.Windows.Documents.FormatProviders.Html;
using Telerik.Windows.Documents.FormatProviders.OpenXml.Docx;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Layout;
using PodosatControls.SecondaryControls.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace LanbeTo.ClientPart
{
    public partial class ReportingMainPage : UserControl
    {
        /// <summary>
        /// Shared HTML provider passed to every Utilities.FillDynamicContent call; AddHeader and
        /// AddFooter create their own local provider only to test whether raw static content
        /// imports as empty.
        /// </summary>
        HtmlFormatProvider provider = new HtmlFormatProvider();

        public string PrintingCode { get; set; }
        public string ExamID { get; set; }
        public string WorkshopProjectID { get; set; }

        /// <summary>
        /// Report codes matched against Temp_ModulCode; replaced wholesale by the content list
        /// panel, or filled directly from PrintingCode in direct-print mode.
        /// </summary>
        private List<string> selectedLightReports = new List<string>();
        /// <summary>
        /// Queue entries whose Code gets a "-compare" suffix for template lookup and whose ID1/ID2
        /// select the two exams compared in each rendered row.
        /// </summary>
        private List<PrintingQueueVM> selectedQueueReports = new List<PrintingQueueVM>();
        /// <summary>
        /// Custom template IDs matched against Temp_ID rather than the module code.
        /// </summary>
        private List<string> selectedCustomReports = new List<string>();

        /// <summary>
        /// The three selection panels exist only when the page opens without a printing code; in
        /// direct-print mode they stay null.
        /// </summary>
        ContentList cl;
        PrintingQueue pq;
        CustomReportTemplates crt;

        /// <summary>
        /// The three arguments are stored before anything is rendered, because Layoutroot_Loaded
        /// decides its mode from PrintingCode and every render step reads ExamID and
        /// WorkshopProjectID.
        /// </summary>
        public ReportingMainPage(string printingCode, string examID, string projectID)
        {
            InitializeComponent();

            PrintingCode = printingCode;
            ExamID = examID;
            WorkshopProjectID = projectID;
            // Runs after InitializeComponent, since radRichTextBox is only created by that call.
            PrintingTools.LoadDictionary(radRichTextBox);

             
        }

        /// <summary>
        /// Chooses between interactive mode (no printing code: build the selection panels and wait
        /// for selections) and direct mode (render the requested reports at once), then hides the
        /// progress indicator in both cases.
        /// </summary>
        private void Layoutroot_Loaded(object sender, RoutedEventArgs e)
        { 
            if (string.IsNullOrEmpty(PrintingCode))
            {
                // Loaded can fire again when the control re-enters the visual tree, so the panels
                // are only built when the menu stack is still empty; otherwise they would be added
                // twice with duplicate handlers.
                if (spMenuItems.Children.Count == 0)
                {
                    cl = new ContentList();
                    cl.SelectionChanged += Cl_SelectionChanged;
                    // The content list starts as the active panel; the Activated handlers below
                    // keep only one panel active at a time.
                    cl.Active = true;
                    cl.Activated += Cl_Activated;
                    spMenuItems.Children.Add(cl);

                    pq = new PrintingQueue();
                    pq.Activated += Pq_Activated;
                    pq.SelectionChanged += Pq_SelectionChanged;
                    spMenuItems.Children.Add(pq);

                    crt = new CustomReportTemplates();
                    crt.Activated += Crt_Activated;
                    crt.SelectionChanged += Crt_SelectionChanged;
                    spMenuItems.Children.Add(crt);
                }
            }
            else
            {
                // Direct mode hides the left selection border and centers the document area,
                // shifting it with a right margin of 100.
                brdLeft.Visibility = System.Windows.Visibility.Collapsed;
                brdContent.HorizontalAlignment = HorizontalAlignment.Center;
                brdContent.Margin = new Thickness(0, 0, 100, 0);
                selectedLightReports.Clear();
                // "all-protocoled" expands to a fixed set of seven report codes rendered one after
                // another with page breaks between them; any other code is rendered as a single
                // report.
                if (PrintingCode == "all-protocoled")
                {
                    selectedLightReports.Add("aofas-for-hallux");
                    selectedLightReports.Add("aofas-for-toes");
                    selectedLightReports.Add("f-cait-left");
                    selectedLightReports.Add("f-cait-right");
                    selectedLightReports.Add("ffi-f");
                    selectedLightReports.Add("lefs");
                    selectedLightReports.Add("sf12");
                }
                else
                {
                    selectedLightReports.Add(PrintingCode);
                }

                // In direct mode the document is built once here; in interactive mode it stays
                // empty until the first selection event arrives.
                FillReportContent();
            }

            prgProgress.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each panel's selection handler stores the panel's list as the new selection and rebuilds
        /// the whole document from all three lists, so the order of reports always follows the
        /// lists rather than the order of clicks.
        /// </summary>
        private void Crt_SelectionChanged(object sender, List<string> selectedItems)
        {
            // The list is kept by reference, so it reflects whatever the panel later does to that
            // same list.
            selectedCustomReports = selectedItems;
            FillReportContent();
        }

        /// <summary>
        /// Queue selections replace the queue list, then the full document is regenerated.
        /// </summary>
        private void Pq_SelectionChanged(object sender, List<PrintingQueueVM> selectedItems)
        {
            selectedQueueReports = selectedItems;
            FillReportContent();
        }

        /// <summary>
        /// Content-list selections replace the light report list, then the full document is
        /// regenerated.
        /// </summary>
        private void Cl_SelectionChanged(object sender, List<string> selectedItems)
        {
            selectedLightReports = selectedItems;
            FillReportContent();
        }

        /// <summary>
        /// Rebuilds the report from scratch: discards the old document, sets 45-unit page margins
        /// and paged layout, adds a header if any template asks for one, renders light, then
        /// custom, then queue reports in that order, and finally adds a footer if any template asks
        /// for one. Any exception is logged and leaves the partly built document on screen.
        /// </summary>
        private void FillReportContent()
        {
            try
            {
                List<ZalsatiaReportTemplates> lightTemplates = PodosatDataProvider.GetSelectedDefaultTemplates(selectedLightReports);
                // Queue codes are turned into comparison template codes and deduplicated, so two
                // queue entries with Code "lefs" cause a single lookup of "lefs-compare"; each
                // entry is still rendered separately later with its own exam pair.
                List<ZalsatiaReportTemplates> queueTemplates = PodosatDataProvider.GetSelectedDefaultTemplates(selectedQueueReports.Select(queueItem => queueItem.Code + "-compare").Distinct().ToList());

                List<ZalsatiaReportTemplates> customTemplates = PodosatDataProvider.GetSelectedCustomTemplates(selectedCustomReports);

                // Custom templates are merged into the light list so that one header/footer check
                // and one lookup list cover both; light reports are found by module code and
                // custom ones by ID.
                lightTemplates.AddRange(customTemplates);

                // Clear Document
                radRichTextBox.Document = new RadDocument();

                // Layout is refreshed right after the margin and layout mode change, before any
                // content is inserted at caret positions.
                radRichTextBox.Document.SectionDefaultPageMargin = new Padding(45);
                radRichTextBox.Document.LayoutMode = DocumentLayoutMode.Paged;
                radRichTextBox.InvalidateMeasure();
                radRichTextBox.Document.MeasureAndArrangeInDefaultSize();

                // The header is attached before any body content is added, and only when at least
                // one light, custom or queue template has Temp_HasHeader set; a null flag counts
                // as false.
                if (lightTemplates.Any(template => template.Temp_HasHeader.GetValueOrDefault()) || queueTemplates.Any(template => template.Temp_HasHeader.GetValueOrDefault()))
                {
                    AddHeader();
                }

                // Counts report slots across all three loops, so every report after the first
                // starts with a page break. A code with no matching template still advances the
                // counter: for codes ["a","b"] where "a" is not found, "b" gets a page break
                // before it.
                int sectionIndex = 0;

                foreach (var item in selectedLightReports)
                {
                    ZalsatiaReportTemplates zalsatiaTemplate = lightTemplates.FirstOrDefault(template => template.Temp_ModulCode == item);

                    if (zalsatiaTemplate != null)
                    {
                        // InsertPageBreak appends a new section, and GenerateHtmlDocumentFromRow
                        // always writes into the last section, so the following rows land after
                        // the break.
                        if (sectionIndex > 0)
                            InsertPageBreak();

                        // Rows are rendered in Row_Order, each one appending a paragraph or table
                        // to the current last section.
                        foreach (var row in zalsatiaTemplate.ZalsatiaTemplateRows.OrderBy(templateRow => templateRow.Row_Order))
                        {
                            // The document is re-laid out before each row because the row code
                            // positions the caret on newly added elements.
                            radRichTextBox.Document.MeasureAndArrangeInDefaultSize();
                            GenerateHtmlDocumentFromRow(row, string.Empty, string.Empty, WorkshopProjectID);
                        }
                    }
                    // Runs whether or not a template was found, as described at the counter above.
                    sectionIndex++;
                }

                foreach (var item in selectedCustomReports)
                {
                    // Custom reports are looked up by Temp_ID in the merged list, which also holds
                    // the custom templates.
                    ZalsatiaReportTemplates zalsatiaTemplate = lightTemplates.FirstOrDefault(template => template.Temp_ID == item);

                    if (zalsatiaTemplate != null)
                    {
                        if (sectionIndex > 0)
                            InsertPageBreak();

                        foreach (var row in zalsatiaTemplate.ZalsatiaTemplateRows.OrderBy(templateRow => templateRow.Row_Order))
                        {
                            radRichTextBox.Document.MeasureAndArrangeInDefaultSize();
                            GenerateHtmlDocumentFromRow(row, string.Empty, string.Empty, WorkshopProjectID);
                        }
                    }
                    sectionIndex++;
                }

                // Queue reports come last; each one is rendered with its own ID1 and ID2, so the
                // same comparison template can appear several times with different exam pairs.
                foreach (var item in selectedQueueReports)
                {
                    // For each template entry carrying this entry's "-compare" code, the first
                    // template with that code is rendered, and the slot counter advances once per
                    // entry.
                    foreach (var queue in queueTemplates.Where(template => template.Temp_ModulCode == item.Code + "-compare"))
                    {
                        ZalsatiaReportTemplates queueTemplate = queueTemplates.FirstOrDefault(template => template.Temp_ModulCode == queue.Temp_ModulCode);

                        if (queueTemplate != null)
                        {
                            if (sectionIndex > 0)
                                InsertPageBreak();

                            foreach (var row in queueTemplate.ZalsatiaTemplateRows.OrderBy(templateRow => templateRow.Row_Order))
                            {
                                radRichTextBox.Document.MeasureAndArrangeInDefaultSize();
                                // Passing the two exam IDs makes GenerateHtmlDocumentFromRow use
                                // the comparison fill instead of the page's single exam.
                                GenerateHtmlDocumentFromRow(row, item.ID1, item.ID2, WorkshopProjectID);
                            }
                        }
                        sectionIndex++;
                    }
                }

                // The footer is built last and only when some template has Temp_HasFooter set; a
                // null flag counts as false.
                if (lightTemplates.Any(template => template.Temp_HasFooter.GetValueOrDefault()) || queueTemplates.Any(template => template.Temp_HasFooter.GetValueOrDefault()))
                {
                    AddFooter();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so a failing template never crashes the
                // page; the user just sees whatever was rendered before the failure.
                LogManager.ParseError(ex, "FillReportContent");
            }
        }

        /// <summary>
        /// Sayfanın alt kısmına sayfa sonu etiketi oluşturan metod.
        /// </summary>
        private void InsertPageBreak()
        {
            // The new section becomes Sections.Last(), which is where GenerateHtmlDocumentFromRow
            // appends the next rows.
            Section section = new Section();

            Paragraph newParagraph = new Paragraph();
            Break newBreak = new Break(BreakType.PageBreak);
            newParagraph.Inlines.Add(newBreak);
            section.Blocks.Add(newParagraph);
            // Adding the section directly to the document model bypasses the editor, so no caret
            // position is needed.
            radRichTextBox.Document.Sections.Add(section);
        }



        /// <summary>
        /// Builds the footer as its own RadDocument: an optional three-cell table for left, center
        /// and right static content, followed by an optional full-width line, all looked up for the
        /// current practitioner. The result replaces the default footer of the first section and is
        /// not linked to the previous one.
        /// </summary>
        private void AddFooter()
        {
            RadDocument newFooterDocument = new RadDocument();
            var htmlProvider = new HtmlFormatProvider();
            RadDocumentEditor editor = new RadDocumentEditor(newFooterDocument);

            // Each lookup may return null when no static content of that type exists for the
            // practitioner; null parts are simply skipped.
            ZalsatiaReportTemplateStaticContent footerLeft = PodosatDataProvider.GetStaticReportContentByType("footer-left", PodosatControls.Tools.CurrentPrat.Prac_ID);
            ZalsatiaReportTemplateStaticContent footerCenter = PodosatDataProvider.GetStaticReportContentByType("footer-center", PodosatControls.Tools.CurrentPrat.Prac_ID);
            ZalsatiaReportTemplateStaticContent footerRight = PodosatDataProvider.GetStaticReportContentByType("footer-right", PodosatControls.Tools.CurrentPrat.Prac_ID);

            // A part counts as empty until its content is found and imports as non-empty HTML, so
            // a missing record and blank HTML are treated the same.
            bool footerLeftIsEmpty = true;
            bool footerCenterIsEmpty = true;
            bool footerRightIsEmpty = true;

            // The footer section is attached to its document first, so the caret can later be
            // moved into its blocks.
            Section footerSection = new Section();
            newFooterDocument.Sections.Add(footerSection);

            // The full-width line is looked up separately and placed below the three-cell table,
            // independent of whether the table is shown.
            ZalsatiaReportTemplateStaticContent footerEntireLine = PodosatDataProvider.GetStaticReportContentByType("footer-entire-line", PodosatControls.Tools.CurrentPrat.Prac_ID);
            radRichTextBox.Document.MeasureAndArrangeInDefaultSize();

            // The table always gets three cells, even if only one side has content, so left,
            // center and right keep their positions.
            Table footerTable = new Table();
            TableRow tableFooterRow1 = new TableRow();
            TableCell leftCell = new TableCell();
            TableCell centerCell = new TableCell();
            TableCell rightCell = new TableCell();
            tableFooterRow1.Cells.Add(leftCell);
            tableFooterRow1.Cells.Add(centerCell);
            tableFooterRow1.Cells.Add(rightCell);
            footerTable.Rows.Add(tableFooterRow1);


            // Nothing in this block runs unless at least one side record exists.
            if (footerLeft != null || footerCenter != null || footerRight != null)
            {
                if (footerLeft != null)
                {
                    Paragraph newParagraph = new Paragraph();
                    // Each existing side gets a placeholder paragraph holding a single space, so
                    // its cell has a paragraph to move the caret into.
                    Span newSpan = new Span(" ");
                    newParagraph.Inlines.Add(newSpan);
                    leftCell.Blocks.Add(newParagraph);

                    // Emptiness is judged on the raw stored HTML before any dynamic filling, so
                    // content that fills to nothing still produces a table.
                    var footerLeftDoc = htmlProvider.Import(footerLeft.Stco_Content);
                    footerLeftIsEmpty = footerLeftDoc.IsEmpty;
                }

                if (footerCenter != null)
                {
                    Paragraph newParagraph = new Paragraph();
                    Span newSpan = new Span(" ");
                    newParagraph.Inlines.Add(newSpan);
                    centerCell.Blocks.Add(newParagraph);

                    var footerCenterDoc = htmlProvider.Import(footerCenter.Stco_Content);
                    footerCenterIsEmpty = footerCenterDoc.IsEmpty;
                }

                if (footerRight != null)
                {
                    Paragraph newParagraph = new Paragraph();
                    Span newSpan = new Span(" ");
                    newParagraph.Inlines.Add(newSpan);
                    rightCell.Blocks.Add(newParagraph);

                    var footerRightDoc = htmlProvider.Import(footerRight.Stco_Content);
                    footerRightIsEmpty = footerRightDoc.IsEmpty;
                }

                // The table is added to the section only when at least one side has visible
                // content; otherwise the cells are left unused.
                if (!footerLeftIsEmpty || !footerCenterIsEmpty || !footerRightIsEmpty)
                {
                    footerSection.Blocks.Add(footerTable);

                    // Each non-empty side follows the same steps: move the caret to the cell, fill
                    // dynamic values for the page's exam and project, copy the whole filled
                    // document and insert it at the caret through the footer editor.
                    if (!footerLeftIsEmpty)
                    {
                        newFooterDocument.CaretPosition.MoveToDocumentElementStart(leftCell);
                        newFooterDocument.MeasureAndArrangeInDefaultSize();

                        // Filling uses the shared provider field, while the emptiness test above
                        // used the local one.
                        RadDocument footerLeftDoc = Utilities.FillDynamicContent(footerLeft.Stco_Content, provider, ExamID, WorkshopProjectID);

                        newFooterDocument.EnsureDocumentMeasuredAndArranged();
                        newFooterDocument.CaretPosition.MoveToDocumentElementStart(leftCell);
                        footerLeftDoc.Selection.SelectAll();
                        // CopySelectedDocumentElements after SelectAll takes the entire filled
                        // document as one fragment, keeping its formatting.
                        DocumentFragment footerLeftFragment = footerLeftDoc.Selection.CopySelectedDocumentElements();
                        editor.InsertFragment(footerLeftFragment);
                    }

                    if (!footerCenterIsEmpty)
                    {
                        newFooterDocument.CaretPosition.MoveToDocumentElementStart(centerCell);
                        newFooterDocument.MeasureAndArrangeInDefaultSize();

                        RadDocument footerCenterDoc = Utilities.FillDynamicContent(footerCenter.Stco_Content, provider, ExamID, WorkshopProjectID);

                        newFooterDocument.EnsureDocumentMeasuredAndArranged();
                        newFooterDocument.CaretPosition.MoveToDocumentElementStart(centerCell);
                        footerCenterDoc.Selection.SelectAll();
                        DocumentFragment footerCenterFragment = footerCenterDoc.Selection.CopySelectedDocumentElements();
                        editor.InsertFragment(footerCenterFragment);
                    }

                    if (!footerRightIsEmpty)
                    {
                        newFooterDocument.CaretPosition.MoveToDocumentElementStart(rightCell);
                        newFooterDocument.MeasureAndArrangeInDefaultSize();

                        RadDocument footerRightDoc = Utilities.FillDynamicContent(footerRight.Stco_Content, provider, ExamID, WorkshopProjectID);

                        newFooterDocument.EnsureDocumentMeasuredAndArranged();
                        newFooterDocument.CaretPosition.MoveToDocumentElementStart(rightCell);
                        footerRightDoc.Selection.SelectAll();
                        DocumentFragment footerRightFragment = footerRightDoc.Selection.CopySelectedDocumentElements();
                        editor.InsertFragment(footerRightFragment);
                    }
                }
            }

            // The full-width line is appended after the table, or alone when no side had content.
            if (footerEntireLine != null)
            {
                // As with the sides, only the raw HTML is tested for emptiness; dynamic filling
                // happens afterwards.
                RadDocument footerDoc = htmlProvider.Import(footerEntireLine.Stco_Content);
                if (!footerDoc.IsEmpty)
                {
                    // A fresh space-holding paragraph is always added here, unlike the header,
                    // which can reuse an existing last paragraph.
                    Paragraph pEmpty = new Paragraph();
                    Span spanEmpty = new Span(" ");
                    pEmpty.Inlines.Add(spanEmpty);

                    footerSection.Blocks.Add(pEmpty);

                    newFooterDocument.CaretPosition.MoveToDocumentElementStart(pEmpty);
                    RadDocument footerDocument = Utilities.FillDynamicContent(footerEntireLine.Stco_Content, provider, ExamID, WorkshopProjectID);

                    footerDocument.Selection.SelectAll();
                    DocumentFragment footerFragment = footerDocument.Selection.CopySelectedDocumentElements();

                    editor.InsertFragment(footerFragment);
                }
            }

            // IsLinkedToPrevious is false so this footer does not take over another section's
            // footer.
            Footer newFooter = new Footer
            {
                Body = newFooterDocument,
                IsLinkedToPrevious = false
            };

            // Only the first section gets this footer; page-break sections added later are not
            // given one here.
            radRichTextBox.UpdateFooter(radRichTextBox.Document.Sections.First(), HeaderFooterType.Default, newFooter);
        }

        /// <summary>
        /// Renders one template row into the last section of the main document. A one-column row
        /// becomes a paragraph; any other column count becomes a single-row table with one cell per
        /// column. Each cell's HTML is filled either for the page's exam and project or, when
        /// firstExamID is set, as a comparison of the two given exams, then copied in as a fragment
        /// at the caret.
        /// </summary>
        private void GenerateHtmlDocumentFromRow(ZalsatiaTemplateRows row, string firstExamID, string secondExamID, string projectID)
        {
            // Taken once at the start, so a page break inserted before this call decides where the
            // whole row goes.
            Section currentSection = radRichTextBox.Document.Sections.Last();
            // The editor wraps the live document, so every insert lands at the document's current
            // caret position.
            RadDocumentEditor editor = new RadDocumentEditor(radRichTextBox.Document);

            if (row.ZalsatiaRowContent != null && row.ZalsatiaRowContent.Count > 0)
            {
                // Contents are ordered by Cont_ColumIndex and then used by position, not by value:
                // indexes 2 and 5 end up in the first and second columns.
                List<ZalsatiaRowContent> rowContents = row.ZalsatiaRowContent.OrderBy(content => content.Cont_ColumIndex).ToList();
                // A row with no contents renders nothing at all, because the check above skips
                // both branches.
                if (row.Row_ColumnCount == 1)
                {
                    Paragraph newParagraph = new Paragraph();
                    currentSection.Blocks.Add(newParagraph);

                    if (rowContents.Count > 0 && rowContents[0].Cont_Content != null)
                    {
                        // The paragraph gets a single space so it has content to place the caret
                        // into before the filled fragment is inserted.
                        Span newSpan = new Span(" ");
                        newParagraph.Inlines.Add(newSpan);
                        // Layout runs before moving the caret so the newly added paragraph has a
                        // position to move to.
                        radRichTextBox.Document.MeasureAndArrangeInDefaultSize();
                        radRichTextBox.Document.CaretPosition.MoveToDocumentElementStart(newParagraph);
                        RadDocument mixedDoc;
                        // Empty firstExamID means a normal report for the page's ExamID and
                        // WorkshopProjectID; the projectID argument is not read here.
                        if (string.IsNullOrEmpty(firstExamID))
                            mixedDoc = Utilities.FillDynamicContent(rowContents[0].Cont_Content, provider, ExamID, WorkshopProjectID);
                        else
                            mixedDoc = Utilities.FillDynamicContentCompare(rowContents[0].Cont_Content, provider, firstExamID, secondExamID);

                        radRichTextBox.Document.MeasureAndArrangeInDefaultSize();

                        radRichTextBox.Document.CaretPosition.MoveToDocumentElementStart(newParagraph);
                        // Selecting all of the filled document and copying it keeps its paragraphs
                        // and formatting when it is inserted.
                        mixedDoc.Selection.SelectAll();
                        DocumentFragment mixedFragment = mixedDoc.Selection.CopySelectedDocumentElements();

                        // Inserts at the caret, i.e. at the start of the new paragraph, ahead of
                        // the placeholder space.
                        editor.InsertFragment(mixedFragment);
                    }
                }
                else
                {
                    // All three cells and their space paragraphs are created up front, but only as
                    // many cells as Row_ColumnCount allows join the row: one always, the second
                    // when the count exceeds 1, the third only when it is exactly 3.
                    Table newTable = new Table();
                    TableRow newRow = new TableRow();
                    TableCell newCell1 = new TableCell();
                    TableCell newCell2 = new TableCell();
                    TableCell newCell3 = new TableCell();

                    Paragraph p1 = new Paragraph();
                    Span span1 = new Span(" ");
                    p1.Inlines.Add(span1);
                    newCell1.Blocks.Add(p1);
                    newRow.Cells.Add(newCell1);

                    Paragraph p2 = new Paragraph();
                    Span span2 = new Span(" ");
                    p2.Inlines.Add(span2);
                    newCell2.Blocks.Add(p2);

                    // For a count of 2 the row holds two cells; p2 still exists for the caret
                    // logic below.
                    if (row.Row_ColumnCount > 1)
                    {
                        newRow.Cells.Add(newCell2);
                    }

                    Paragraph p3 = new Paragraph();
                    // p3 gets its space and cell only for three-column rows; for other counts it
                    // stays detached and the third-column block below is skipped.
                    if (row.Row_ColumnCount == 3)
                    {
                        Span span3 = new Span(" ");
                        p3.Inlines.Add(span3);
                        newCell3.Blocks.Add(p3);
                        newRow.Cells.Add(newCell3);
                    }

                    // Widths are percentages of the table: 2 columns give 50/50, and every other
                    // count here gives 33.33 per cell, e.g. 3 columns give three cells of 33.33%.
                    if (row.Row_ColumnCount == 1)
                    {
                        newCell1.PreferredWidth = new Telerik.Windows.Documents.Model.TableWidthUnit(Telerik.Windows.Documents.Model.TableWidthUnitType.Percentage, 100);
                    }
                    else if (row.Row_ColumnCount == 2)
                    {
                        newCell1.PreferredWidth = new Telerik.Windows.Documents.Model.TableWidthUnit(Telerik.Windows.Documents.Model.TableWidthUnitType.Percentage, 50);
                        newCell2.PreferredWidth = new Telerik.Windows.Documents.Model.TableWidthUnit(Telerik.Windows.Documents.Model.TableWidthUnitType.Percentage, 50);
                    }
                    else
                    {
                        newCell1.PreferredWidth = new Telerik.Windows.Documents.Model.TableWidthUnit(Telerik.Windows.Documents.Model.TableWidthUnitType.Percentage, 33.33);
                        newCell2.PreferredWidth = new Telerik.Windows.Documents.Model.TableWidthUnit(Telerik.Windows.Documents.Model.TableWidthUnitType.Percentage, 33.33);
                        newCell3.PreferredWidth = new Telerik.Windows.Documents.Model.TableWidthUnit(Telerik.Windows.Documents.Model.TableWidthUnitType.Percentage, 33.33);
                    }

                    // The table is placed in the section and laid out before any caret moves into
                    // its cells.
                    newTable.Rows.Add(newRow);
                    currentSection.Blocks.Add(newTable);
                    // Both layout calls run so the cell paragraphs have positions before the caret
                    // is moved into p1.
                    radRichTextBox.Document.MeasureAndArrangeInDefaultSize();
                    radRichTextBox.Document.EnsureDocumentMeasuredAndArranged();

                    // The first content always exists here, since the row was only entered with at
                    // least one content; only its HTML is checked for null.
                    if (rowContents[0] != null && rowContents[0].Cont_Content != null)
                    {
                        RadDocument mixedDoc;

                        if (string.IsNullOrEmpty(firstExamID))
                            mixedDoc = Utilities.FillDynamicContent(rowContents[0].Cont_Content, provider, ExamID, WorkshopProjectID);
                        else
                            mixedDoc = Utilities.FillDynamicContentCompare(rowContents[0].Cont_Content, provider, firstExamID, secondExamID);

                        radRichTextBox.Document.MeasureAndArrangeInDefaultSize();
                        editor.Document.CaretPosition.MoveToStartOfDocumentElement(p1);
                        radRichTextBox.Document.MeasureAndArrangeInDefaultSize();

                        mixedDoc.Selection.SelectAll();
                        DocumentFragment newFragment = mixedDoc.Selection.CopySelectedDocumentElements();
                        editor.InsertFragment(newFragment);
                    }



                    // Later columns accept empty or null content, unlike the first column, which
                    // only checks for null.
                    if (row.Row_ColumnCount > 1)
                    {
                        // rowContents may hold fewer items than Row_ColumnCount, so the count is
                        // checked before indexing the second content.
                        if (rowContents.Count > 1 && !string.IsNullOrEmpty(rowContents[1].Cont_Content))
                        {
                            RadDocument mixedDoc;

                            if (string.IsNullOrEmpty(firstExamID))
                                mixedDoc = Utilities.FillDynamicContent(rowContents[1].Cont_Content, provider, ExamID, WorkshopProjectID);
                            else
                                mixedDoc = Utilities.FillDynamicContentCompare(rowContents[1].Cont_Content, provider, firstExamID, secondExamID);

                            radRichTextBox.Document.MeasureAndArrangeInDefaultSize();
                            editor.Document.CaretPosition.MoveToStartOfDocumentElement(p2);
                            radRichTextBox.Document.MeasureAndArrangeInDefaultSize();

                            mixedDoc.Selection.SelectAll();
                            DocumentFragment newFragment = mixedDoc.Selection.CopySelectedDocumentElements();
                            editor.InsertFragment(newFragment);
                        }
                        else
                        {
                            // A missing second content still moves the caret into p2 and inserts
                            // an empty fragment, keeping the cell's structure unchanged.
                            editor.Document.CaretPosition.MoveToStartOfDocumentElement(p2);
                            editor.InsertFragment(new DocumentFragment(new RadDocument()));
                        }
                    }


                    // Third-column handling only runs for exactly three columns, matching the
                    // condition that added the third cell.
                    if (row.Row_ColumnCount == 3)
                    {
                        if (rowContents.Count > 2 && !string.IsNullOrEmpty(rowContents[2].Cont_Content))
                        {
                            RadDocument mixedDoc;

                            if (string.IsNullOrEmpty(firstExamID))
                                mixedDoc = Utilities.FillDynamicContent(rowContents[2].Cont_Content, provider, ExamID, WorkshopProjectID);
                            else
                                mixedDoc = Utilities.FillDynamicContentCompare(rowContents[2].Cont_Content, provider, firstExamID, secondExamID);

                            radRichTextBox.Document.MeasureAndArrangeInDefaultSize();
                            editor.Document.CaretPosition.MoveToStartOfDocumentElement(p3);
                            radRichTextBox.Document.MeasureAndArrangeInDefaultSize();

                            mixedDoc.Selection.SelectAll();
                            DocumentFragment newFragment = mixedDoc.Selection.CopySelectedDocumentElements();
                            editor.InsertFragment(newFragment);
                        }
                        else
                        {
                            editor.Document.CaretPosition.MoveToStartOfDocumentElement(p3);
                            editor.InsertFragment(new DocumentFragment(new RadDocument()));
                        }
                    }

                }

            }
        }


        /// <summary>
        /// Builds the header like AddFooter builds the footer, but the full-width line goes at the
        /// top of a section that may already hold the three-cell table. The finished document
        /// replaces the default header of the first section.
        /// </summary>
        private void AddHeader()
        {
            RadDocument newHeaderDocument = new RadDocument();
            RadDocumentEditor editor = new RadDocumentEditor(newHeaderDocument);
            var htmlProvider = new HtmlFormatProvider();

            ZalsatiaReportTemplateStaticContent headerLeft = PodosatDataProvider.GetStaticReportContentByType("header-left", PodosatControls.Tools.CurrentPrat.Prac_ID);
            ZalsatiaReportTemplateStaticContent headerCenter = PodosatDataProvider.GetStaticReportContentByType("header-center", PodosatControls.Tools.CurrentPrat.Prac_ID);
            ZalsatiaReportTemplateStaticContent headerRight = PodosatDataProvider.GetStaticReportContentByType("header-right", PodosatControls.Tools.CurrentPrat.Prac_ID);

            bool headerLeftIsEmpty = true;
            bool headerCenterIsEmpty = true;
            bool headerRightIsEmpty = true;

            // Three fixed cells keep left, center and right content in position even when some
            // sides are missing.
            Table headerTable = new Table();
            TableRow tableHeaderRow1 = new TableRow();
            TableCell leftCell = new TableCell();
            TableCell centerCell = new TableCell();
            TableCell rightCell = new TableCell();
            tableHeaderRow1.Cells.Add(leftCell);
            tableHeaderRow1.Cells.Add(centerCell);
            tableHeaderRow1.Cells.Add(rightCell);
            headerTable.Rows.Add(tableHeaderRow1);

            // The section is attached before any caret moves, because the caret can only be placed
            // in blocks that belong to the document.
            Section headerSection = new Section();
            newHeaderDocument.Sections.Add(headerSection);

            if (headerLeft != null || headerCenter != null || headerRight != null)
            {
                if (headerLeft != null)
                {
                    Paragraph newParagraph = new Paragraph();
                    Span newSpan = new Span(" ");
                    newParagraph.Inlines.Add(newSpan);
                    leftCell.Blocks.Add(newParagraph);

                    var headerLeftDoc = htmlProvider.Import(headerLeft.Stco_Content);
                    headerLeftIsEmpty = headerLeftDoc.IsEmpty;
                }

                if (headerCenter != null)
                {
                    Paragraph newParagraph = new Paragraph();
                    Span newSpan = new Span(" ");
                    newParagraph.Inlines.Add(newSpan);
                    centerCell.Blocks.Add(newParagraph);

                    var headerCenterDoc = htmlProvider.Import(headerCenter.Stco_Content);
                    headerCenterIsEmpty = headerCenterDoc.IsEmpty;
                }

                if (headerRight != null)
                {
                    Paragraph newParagraph = new Paragraph();
                    Span newSpan = new Span(" ");
                    newParagraph.Inlines.Add(newSpan);
                    rightCell.Blocks.Add(newParagraph);

                    var headerRightDoc = htmlProvider.Import(headerRight.Stco_Content);
                    headerRightIsEmpty = headerRightDoc.IsEmpty;
                }

                // The table is added only when at least one side imports as non-empty HTML; sides
                // are then filled one at a time through the header editor.
                if (!headerLeftIsEmpty || !headerCenterIsEmpty || !headerRightIsEmpty)
                {
                    headerSection.Blocks.Add(headerTable);

                    if (!headerLeftIsEmpty)
                    {
                        newHeaderDocument.CaretPosition.MoveToDocumentElementStart(leftCell);
                        newHeaderDocument.MeasureAndArrangeInDefaultSize();

                        RadDocument headerLeftDoc = Utilities.FillDynamicContent(headerLeft.Stco_Content, provider, ExamID, WorkshopProjectID);

                        newHeaderDocument.CaretPosition.MoveToDocumentElementStart(leftCell);
                        headerLeftDoc.Selection.SelectAll();
                        DocumentFragment headerLeftFragment = headerLeftDoc.Selection.CopySelectedDocumentElements();
                        editor.InsertFragment(headerLeftFragment);
                    }

                    if (!headerCenterIsEmpty)
                    {
                        newHeaderDocument.CaretPosition.MoveToDocumentElementStart(centerCell);
                        newHeaderDocument.MeasureAndArrangeInDefaultSize();

                        RadDocument headerCenterDoc = Utilities.FillDynamicContent(headerCenter.Stco_Content, provider, ExamID, WorkshopProjectID);

                        newHeaderDocument.CaretPosition.MoveToDocumentElementStart(centerCell);
                        headerCenterDoc.Selection.SelectAll();
                        DocumentFragment headerCenterFragment = headerCenterDoc.Selection.CopySelectedDocumentElements();
                        editor.InsertFragment(headerCenterFragment);
                    }

                    if (!headerRightIsEmpty)
                    {
                        newHeaderDocument.CaretPosition.MoveToDocumentElementStart(rightCell);
                        newHeaderDocument.MeasureAndArrangeInDefaultSize();

                        RadDocument headerRightDoc = Utilities.FillDynamicContent(headerRight.Stco_Content, provider, ExamID, WorkshopProjectID);

                        newHeaderDocument.CaretPosition.MoveToDocumentElementStart(rightCell);
                        headerRightDoc.Selection.SelectAll();
                        DocumentFragment headerRightFragment = headerRightDoc.Selection.CopySelectedDocumentElements();
                        editor.InsertFragment(headerRightFragment);
                    }
                }
            }

            // Unlike the sides, the full-width line is fetched after the table is built.
            ZalsatiaReportTemplateStaticContent entireLine = PodosatDataProvider.GetStaticReportContentByType("header-entire-line", PodosatControls.Tools.CurrentPrat.Prac_ID);

            if (entireLine != null)
            {
                RadDocument headerDoc = htmlProvider.Import(entireLine.Stco_Content);
                if (!headerDoc.IsEmpty)
                {
                    Paragraph pEmpty;
                    // The last block of the header section decides where the full-width line goes.
                    Block block = headerSection.Blocks.LastOrDefault();
                    // A new space-holding paragraph is added when the section has no blocks or
                    // ends with the table; if it already ends in a paragraph, that paragraph is
                    // reused.
                    if (block == null || !(block is Paragraph))
                    {
                        pEmpty = new Paragraph();
                        var spanEmpty = new Span(" ");
                        pEmpty.Inlines.Add(spanEmpty);
                        headerSection.Blocks.Add(pEmpty);
                    }
                    else
                        pEmpty = block as Paragraph;

                    newHeaderDocument.CaretPosition.MoveToDocumentElementStart(pEmpty);
                    RadDocument headerDocument = Utilities.FillDynamicContent(entireLine.Stco_Content, provider, ExamID, WorkshopProjectID);
                    headerDocument.Selection.SelectAll();

                    DocumentFragment headerFragment = headerDocument.Selection.CopySelectedDocumentElements();

                    editor.InsertFragment(headerFragment);
                }
            }

            // Not linked to previous, so this header stands on its own.
            Header newHeader = new Header
            {
                Body = newHeaderDocument,
                IsLinkedToPrevious = false
            };
            // Attached only to the first section; later page-break sections are not given a header
            // here.
            radRichTextBox.UpdateHeader(radRichTextBox.Document.Sections.First(), HeaderFooterType.Default, newHeader);
        }


        /// <summary>
        /// Activating one panel marks the other two inactive; the custom templates panel only
        /// exists once all three panels are built.
        /// </summary>
        private void Crt_Activated(object sender)
        {
            cl.Active = false;
            pq.Active = false;
        }

        /// <summary>
        /// crt is created last in Layoutroot_Loaded, so a non-null crt means cl also exists.
        /// </summary>
        private void Pq_Activated(object sender)
        {
            if (crt != null)
            {
                cl.Active = false;
                crt.Active = false;
            }
        }

        /// <summary>
        /// The same check on crt is used here before clearing the other two panels.
        /// </summary>
        private void Cl_Activated(object sender)
        {

            if (crt != null)
            {
                pq.Active = false;
                crt.Active = false;
            }
        }



        /// <summary>
        /// Prints the current document, using the patient's full name and the appointment start
        /// date as the job name when both a patient and an appointment are current; otherwise the
        /// name is empty.
        /// </summary>
        private void imgPrint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Native mode with no scaling prints the paged layout as it is; UseDefaultPrinter set
            // to false means it is not sent straight to the default printer.
            PrintSettings settings = new PrintSettings()
            {
                DocumentName = PodosatControls.Tools.CurrentPatient != null && PodosatControls.Tools.CurrentAppointment != null
                    ? PodosatControls.Tools.CurrentPatient.FullName + "-" + string.Format(PodosatControls.Tools.DateTimeFormat, PodosatControls.Tools.CurrentAppointment.Appo_StartDate)
                    : string.Empty,
                PrintMode = PrintMode.Native,
                PrintScaling = PrintScaling.None,
                UseDefaultPrinter = false,
            };
            // Prints whatever the editor currently holds, including any partial result after a
            // logged render error.
            radRichTextBox.Print(settings);
        }

        /// <summary>
        /// The returned path is not needed here.
        /// </summary>
        private void imgSave_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SaveDocument();
        }


        /// <summary>
        /// Asks for a target file and exports the current document to it, returning the chosen
        /// path, or an empty string when the dialog is cancelled. imgSend relies on that empty
        /// result to skip mailing.
        /// </summary>
        private string SaveDocument()
        {
            SaveFileDialog dialog = new SaveFileDialog();

            // With a current patient and appointment, the dialog opens in that appointment's
            // "Documents" folder under AppointmentRoot and uses the patient name and date as its
            // title.
            if (PodosatControls.Tools.CurrentPatient != null && PodosatControls.Tools.CurrentAppointment != null)
            {
                dialog.Title = PodosatControls.Tools.CurrentPatient.FullName + "-" + string.Format(PodosatControls.Tools.DateTimeFormat, PodosatControls.Tools.CurrentAppointment.Appo_StartDate);
                dialog.InitialDirectory = Path.Combine(PodosatControls.Tools.AppointmentRoot, PodosatControls.Tools.CurrentAppointment.Appo_ID, "Documents");

                // The folder is created up front so the dialog can open inside it.
                if (!Directory.Exists(dialog.InitialDirectory))
                    Directory.CreateDirectory(dialog.InitialDirectory);
            }
            else
            {
                // Without patient and appointment context the dialog starts on the desktop.
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            // The filter offers PDF and Word; ".pdf" is the default extension.
            dialog.DefaultExt = ".pdf";
            dialog.Filter = "PDF|*.pdf|Word|*.docx";
            dialog.FilterIndex = 0;

            var result = dialog.ShowDialog();

            // A null dialog result counts as cancelled.
            if (result.GetValueOrDefault())
            {
                // The extension check ignores case, so "REPORT.PDF" also goes to PDF; every other
                // extension is written as DOCX.
                if (Path.GetExtension(dialog.FileName).ToLower() == ".pdf")
                {
                    PdfFormatProvider provider = new PdfFormatProvider();

                    using (Stream stream = File.Create(dialog.FileName))
                    {
                        provider.Export(radRichTextBox.Document, stream);
                    }
                }
                else
                {
                    // Word export uses FileMode.Create, which overwrites an existing file, as
                    // File.Create does for PDF.
                    DocxFormatProvider provider = new DocxFormatProvider();
                    using (FileStream fs = new FileStream(dialog.FileName, FileMode.Create))
                    {
                        provider.Export(radRichTextBox.Document, fs);
                    }
                }

                // Opens the folder holding the saved file once the stream is closed.
                Process.Start(Path.GetDirectoryName(dialog.FileName));

                // Only a completed save returns a path.
                return dialog.FileName;
            }
            // Empty means cancelled; callers treat it as nothing saved.
            return string.Empty;

        }

        /// <summary>
        /// Mailing always saves first, so the popup always gets a file that exists on disk.
        /// </summary>
        private void imgSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string fileName = SaveDocument();

            // A cancelled save yields an empty name, and then no mail popup is shown.
            if (!string.IsNullOrEmpty(fileName))
            {
                MailPopup popup = new MailPopup(fileName);

                popup.ShowDialog();
            }
        }


    }
}
