// Stand-in of Telerik's document model (not the real suite), written from its callers in 002_LanbeToClientPart:
// plain classes that hold sections, paragraphs, spans, breaks and tables. Nothing here is laid out: "measuring"
// only gives a fresh document its first section and tells the box showing it that the document changed.
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Selection;

namespace Telerik.Windows.Documents.Model
{
    /// <summary>
    /// Sections hold blocks, which are paragraphs of spans and breaks or tables of rows of cells,
    /// and a cell holds its own blocks; the reading-order walk flattens tables into their cells'
    /// paragraphs, and the editor splices a fragment's blocks in at the caret's block.
    /// </summary>
    public enum DocumentLayoutMode
    {
        Paged
    }

    public enum BreakType
    {
        PageBreak
    }

    public enum TableWidthUnitType
    {
        Percentage
    }

    public enum HeaderFooterType
    {
        Default
    }

    public class RadDocument
    {
        public RadDocument()
        {
            Sections = new List<Section>();
            CaretPosition = new DocumentPosition();
            Selection = new DocumentSelection(this);
        }

        public List<Section> Sections { get; private set; }

        public Padding SectionDefaultPageMargin { get; set; }

        public DocumentLayoutMode LayoutMode { get; set; }

        public DocumentPosition CaretPosition { get; private set; }

        public DocumentSelection Selection { get; private set; }

        public bool IsEmpty
        {
            get { return !ParagraphsOf(Sections.SelectMany(s => s.Blocks)).Any(p => p.Text.Length > 0); }
        }

        // Raised when the document was measured or had a fragment inserted: the box showing it shows it anew.
        internal event EventHandler Changed;

        public void MeasureAndArrangeInDefaultSize()
        {
            if (Sections.Count == 0)
            {
                Sections.Add(new Section());
            }
            OnChanged();
        }

        public void EnsureDocumentMeasuredAndArranged()
        {
            MeasureAndArrangeInDefaultSize();
        }

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        // The paragraphs in reading order: the first section's header, the sections (table cells row by row),
        // then the first section's footer.
        internal IEnumerable<Paragraph> ParagraphsInOrder()
        {
            Section first = Sections.FirstOrDefault();
            IEnumerable<Paragraph> header = first?.Header?.Body == null ? Enumerable.Empty<Paragraph>() : ParagraphsOf(first.Header.Body.Sections.SelectMany(s => s.Blocks));
            IEnumerable<Paragraph> footer = first?.Footer?.Body == null ? Enumerable.Empty<Paragraph>() : ParagraphsOf(first.Footer.Body.Sections.SelectMany(s => s.Blocks));
            return header.Concat(ParagraphsOf(Sections.SelectMany(s => s.Blocks))).Concat(footer);
        }

        internal static IEnumerable<Paragraph> ParagraphsOf(IEnumerable<Block> blocks)
        {
            foreach (Block block in blocks)
            {
                if (block is Table table)
                {
                    foreach (TableCell cell in table.Rows.SelectMany(r => r.Cells))
                    {
                        foreach (Paragraph paragraph in ParagraphsOf(cell.Blocks))
                        {
                            yield return paragraph;
                        }
                    }
                }
                else
                {
                    yield return (Paragraph)block;
                }
            }
        }
    }

    // Base of the elements the caret can be put on.
    public abstract class DocumentElement
    {
    }

    public class Section : DocumentElement
    {
        public Section()
        {
            Blocks = new List<Block>();
        }

        public List<Block> Blocks { get; private set; }

        // Set by RadRichTextBox.UpdateHeader and UpdateFooter.
        internal Header Header { get; set; }

        internal Footer Footer { get; set; }
    }

    public abstract class Block : DocumentElement
    {
    }

    public class Paragraph : Block
    {
        public Paragraph()
        {
            Inlines = new List<Inline>();
        }

        public List<Inline> Inlines { get; private set; }

        internal string Text
        {
            get { return string.Concat(Inlines.OfType<Span>().Select(s => s.Text)); }
        }

        internal bool HasPageBreak
        {
            get { return Inlines.OfType<Break>().Any(); }
        }
    }

    public abstract class Inline : DocumentElement
    {
    }

    public class Span : Inline
    {
        public Span(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; }
    }

    public class Break : Inline
    {
        /// <summary>
        /// The type is not kept, unlike Telerik's Break, which keeps its break type: here
        /// HasPageBreak counts every Break as a page break.
        /// </summary>
        public Break(BreakType type)
        {
        }
    }

    public class Table : Block
    {
        public Table()
        {
            Rows = new List<TableRow>();
        }

        public List<TableRow> Rows { get; private set; }
    }

    public class TableRow : DocumentElement
    {
        public TableRow()
        {
            Cells = new List<TableCell>();
        }

        public List<TableCell> Cells { get; private set; }
    }

    public class TableCell : DocumentElement
    {
        public TableCell()
        {
            Blocks = new List<Block>();
        }

        public List<Block> Blocks { get; private set; }

        public TableWidthUnit PreferredWidth { get; set; }
    }

    public class TableWidthUnit
    {
        /// <summary>
        /// The unit type is not kept, unlike Telerik's TableWidthUnit, which keeps it beside the
        /// value; only Value is stored.
        /// </summary>
        public TableWidthUnit(TableWidthUnitType type, double value)
        {
            Value = value;
        }

        public double Value { get; private set; }
    }

    public abstract class HeaderFooterBase
    {
        public RadDocument Body { get; set; }

        public bool IsLinkedToPrevious { get; set; }
    }

    public class Header : HeaderFooterBase
    {
    }

    public class Footer : HeaderFooterBase
    {
    }

    // The blocks of a whole document, to be inserted into another one.
    public class DocumentFragment
    {
        public DocumentFragment(RadDocument document)
        {
            Blocks = document.Sections.SelectMany(s => s.Blocks).ToList();
        }

        internal List<Block> Blocks { get; private set; }
    }

    public class RadDocumentEditor
    {
        public RadDocumentEditor(RadDocument document)
        {
            Document = document;
        }

        public RadDocument Document { get; private set; }

        // Inserts the fragment's blocks at the start of the caret's paragraph or table cell; the caret's paragraph
        // goes on after the last inserted paragraph, as text typed at its start would. With no caret, at the end.
        public void InsertFragment(DocumentFragment fragment)
        {
            DocumentElement element = Document.CaretPosition.Element;
            List<Block> blocks = null;
            int index = 0;

            if (element is TableCell cell)
            {
                blocks = cell.Blocks;
            }
            else if (element is Block block)
            {
                blocks = Document.Sections.Select(s => ContainerOf(s.Blocks, block)).FirstOrDefault(b => b != null);
                if (blocks != null)
                {
                    index = blocks.IndexOf(block);
                }
            }

            if (blocks == null)
            {
                if (Document.Sections.Count == 0)
                {
                    Document.Sections.Add(new Section());
                }
                blocks = Document.Sections.Last().Blocks;
                index = blocks.Count;
            }

            Paragraph caretParagraph = index < blocks.Count ? blocks[index] as Paragraph : null;
            blocks.InsertRange(index, fragment.Blocks);

            if (caretParagraph != null && fragment.Blocks.LastOrDefault() is Paragraph last)
            {
                last.Inlines.AddRange(caretParagraph.Inlines);
                blocks.Remove(caretParagraph);
            }

            Document.OnChanged();
        }

        private static List<Block> ContainerOf(List<Block> blocks, Block target)
        {
            if (blocks.Contains(target))
            {
                return blocks;
            }
            foreach (TableCell cell in blocks.OfType<Table>().SelectMany(t => t.Rows).SelectMany(r => r.Cells))
            {
                List<Block> found = ContainerOf(cell.Blocks, target);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
