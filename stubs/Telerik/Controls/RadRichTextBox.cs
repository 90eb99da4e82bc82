// Stand-in of Telerik's RadRichTextBox (not the real suite), written from its callers in 002_LanbeToClientPart:
// a WPF RichTextBox that shows its RadDocument as a FlowDocument (the first section's header first, then the
// sections, a page break before a paragraph that holds a Break, then the footer) and takes the user's edits
// back into the RadDocument. Printing goes through WPF printing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.UI;
using Flow = System.Windows.Documents;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The HeaderFooterType argument is ignored in this stub, and the header always replaces the
    /// section's single Header, whereas Telerik keeps a section's first, even and default headers
    /// apart and sets the one named by the type.
    /// </summary>
    public class RadRichTextBox : RichTextBox
    {
        private const string HeaderTag = "header";
        private const string FooterTag = "footer";

        private RadDocument document;
        private bool showPending;
        private bool showing;

        public RadRichTextBox()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Document = new RadDocument();
        }

        public new RadDocument Document
        {
            get { return document; }
            set
            {
                if (document != null)
                {
                    document.Changed -= Document_Changed;
                }
                document = value;
                if (document != null)
                {
                    document.Changed += Document_Changed;
                }
                Document_Changed(this, EventArgs.Empty);
            }
        }

        public void UpdateHeader(Section section, HeaderFooterType type, Header header)
        {
            section.Header = header;
            Document_Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// The type argument is ignored here in the same way: the footer always replaces the
        /// section's single Footer, unlike Telerik, which keeps first, even and default footers
        /// apart.
        /// </summary>
        public void UpdateFooter(Section section, HeaderFooterType type, Footer footer)
        {
            section.Footer = footer;
            Document_Changed(this, EventArgs.Empty);
        }

        public void Print(PrintSettings settings)
        {
            PrintDialog dialog = new PrintDialog();
            if (!settings.UseDefaultPrinter && dialog.ShowDialog() != true)
            {
                return;
            }

            Flow.FlowDocument flow = ToFlowDocument(document);
            flow.PageWidth = dialog.PrintableAreaWidth;
            flow.PageHeight = dialog.PrintableAreaHeight;
            flow.ColumnWidth = dialog.PrintableAreaWidth;
            if (document != null)
            {
                var margin = document.SectionDefaultPageMargin;
                flow.PagePadding = new Thickness(margin.Left, margin.Top, margin.Right, margin.Bottom);
            }
            dialog.PrintDocument(((Flow.IDocumentPaginatorSource)flow).DocumentPaginator, settings.DocumentName);
        }

        // The document changes many times while a report is built: it is shown once, after the caller is done.
        private void Document_Changed(object sender, EventArgs e)
        {
            if (!showPending)
            {
                showPending = true;
                Dispatcher.BeginInvoke(new Action(ShowDocument));
            }
        }

        private void ShowDocument()
        {
            showPending = false;
            showing = true;
            base.Document = ToFlowDocument(document);
            showing = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!showing && !showPending && document != null)
            {
                ReadFlowDocument();
            }
        }

        private static Flow.FlowDocument ToFlowDocument(RadDocument source)
        {
            Flow.FlowDocument flow = new Flow.FlowDocument();
            if (source == null)
            {
                return flow;
            }

            Section first = source.Sections.FirstOrDefault();
            if (first?.Header?.Body != null)
            {
                flow.Blocks.Add(ToFlowSection(first.Header.Body.Sections.SelectMany(s => s.Blocks), HeaderTag));
            }
            foreach (Section section in source.Sections)
            {
                flow.Blocks.Add(ToFlowSection(section.Blocks, null));
            }
            if (first?.Footer?.Body != null)
            {
                flow.Blocks.Add(ToFlowSection(first.Footer.Body.Sections.SelectMany(s => s.Blocks), FooterTag));
            }
            return flow;
        }

        private static Flow.Section ToFlowSection(IEnumerable<Block> blocks, string tag)
        {
            Flow.Section flowSection = new Flow.Section { Tag = tag };
            foreach (Block block in blocks)
            {
                flowSection.Blocks.Add(ToFlowBlock(block));
            }
            return flowSection;
        }

        private static Flow.Block ToFlowBlock(Block block)
        {
            if (block is Table table)
            {
                Flow.Table flowTable = new Flow.Table();
                Flow.TableRowGroup group = new Flow.TableRowGroup();
                flowTable.RowGroups.Add(group);
                foreach (TableRow row in table.Rows)
                {
                    Flow.TableRow flowRow = new Flow.TableRow();
                    foreach (TableCell cell in row.Cells)
                    {
                        Flow.TableCell flowCell = new Flow.TableCell();
                        foreach (Block cellBlock in cell.Blocks)
                        {
                            flowCell.Blocks.Add(ToFlowBlock(cellBlock));
                        }
                        flowRow.Cells.Add(flowCell);
                    }
                    group.Rows.Add(flowRow);
                }

                // Percentages of the first row's cells become the shares of the columns.
                foreach (TableCell cell in table.Rows.Take(1).SelectMany(r => r.Cells))
                {
                    double share = cell.PreferredWidth == null ? 1 : cell.PreferredWidth.Value;
                    flowTable.Columns.Add(new Flow.TableColumn { Width = new GridLength(share, GridUnitType.Star) });
                }
                return flowTable;
            }

            Paragraph paragraph = (Paragraph)block;
            Flow.Paragraph flowParagraph = new Flow.Paragraph { BreakPageBefore = paragraph.HasPageBreak };
            foreach (Span span in paragraph.Inlines.OfType<Span>())
            {
                flowParagraph.Inlines.Add(new Flow.Run(span.Text));
            }
            return flowParagraph;
        }

        // The user's edits: the shown FlowDocument is read back into the same RadDocument.
        private void ReadFlowDocument()
        {
            List<Block> headerBlocks = null;
            List<Block> footerBlocks = null;
            List<Section> sections = new List<Section>();

            foreach (Flow.Block flowBlock in base.Document.Blocks)
            {
                Flow.Section flowSection = flowBlock as Flow.Section;
                if (flowSection != null && HeaderTag.Equals(flowSection.Tag))
                {
                    headerBlocks = FromFlowBlocks(flowSection.Blocks);
                }
                else if (flowSection != null && FooterTag.Equals(flowSection.Tag))
                {
                    footerBlocks = FromFlowBlocks(flowSection.Blocks);
                }
                else
                {
                    if (flowSection != null || sections.Count == 0)
                    {
                        sections.Add(new Section());
                    }
                    sections.Last().Blocks.AddRange(FromFlowBlocks(flowSection != null ? flowSection.Blocks : (IEnumerable<Flow.Block>)new[] { flowBlock }));
                }
            }

            document.Sections.Clear();
            document.Sections.AddRange(sections);
            if (sections.Count > 0)
            {
                sections[0].Header = headerBlocks == null ? null : new Header { Body = DocumentOf(headerBlocks) };
                sections[0].Footer = footerBlocks == null ? null : new Footer { Body = DocumentOf(footerBlocks) };
            }
        }

        private static RadDocument DocumentOf(List<Block> blocks)
        {
            RadDocument body = new RadDocument();
            Section section = new Section();
            section.Blocks.AddRange(blocks);
            body.Sections.Add(section);
            return body;
        }

        private static List<Block> FromFlowBlocks(IEnumerable<Flow.Block> flowBlocks)
        {
            List<Block> blocks = new List<Block>();
            foreach (Flow.Block flowBlock in flowBlocks)
            {
                if (flowBlock is Flow.Table flowTable)
                {
                    Table table = new Table();
                    foreach (Flow.TableRow flowRow in flowTable.RowGroups.SelectMany(g => g.Rows))
                    {
                        TableRow row = new TableRow();
                        for (int i = 0; i < flowRow.Cells.Count; i++)
                        {
                            TableCell cell = new TableCell();
                            cell.Blocks.AddRange(FromFlowBlocks(flowRow.Cells[i].Blocks));
                            if (i < flowTable.Columns.Count)
                            {
                                cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percentage, flowTable.Columns[i].Width.Value);
                            }
                            row.Cells.Add(cell);
                        }
                        table.Rows.Add(row);
                    }
                    blocks.Add(table);
                }
                else if (flowBlock is Flow.Paragraph flowParagraph)
                {
                    Paragraph paragraph = new Paragraph();
                    if (flowParagraph.BreakPageBefore)
                    {
                        paragraph.Inlines.Add(new Break(BreakType.PageBreak));
                    }
                    paragraph.Inlines.Add(new Span(new Flow.TextRange(flowParagraph.ContentStart, flowParagraph.ContentEnd).Text));
                    blocks.Add(paragraph);
                }
                else if (flowBlock is Flow.Section innerSection)
                {
                    blocks.AddRange(FromFlowBlocks(innerSection.Blocks));
                }
                else if (flowBlock is Flow.List list)
                {
                    blocks.AddRange(FromFlowBlocks(list.ListItems.SelectMany(item => item.Blocks)));
                }
            }
            return blocks;
        }
    }
}
