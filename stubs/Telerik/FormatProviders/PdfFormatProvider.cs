// Stand-in of Telerik's PdfFormatProvider (not the real suite), written from its caller: Export writes the
// document's paragraphs (header, sections with table cells row by row, footer) in order as wrapped lines of
// text on A4 pages with PDFsharp; a paragraph holding a page break starts a new page.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders.Pdf
{
    public class PdfFormatProvider
    {
        static PdfFormatProvider()
        {
            // The program runs on Windows: PDFsharp takes Arial from the Windows fonts.
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }

        public void Export(RadDocument document, Stream output)
        {
            PdfDocument pdf = new PdfDocument();
            XFont font = new XFont("Arial", 10);
            double lineHeight = font.GetHeight();
            // The page margin is in device independent pixels (1/96 inch); PDF counts points (1/72 inch).
            double margin = document.SectionDefaultPageMargin.Left * 0.75;

            PdfPage page = null;
            XGraphics graphics = null;
            double y = 0;
            bool pageHasText = false;

            foreach (Paragraph paragraph in document.ParagraphsInOrder())
            {
                if (page == null || (paragraph.HasPageBreak && pageHasText))
                {
                    graphics?.Dispose();
                    page = pdf.AddPage();
                    graphics = XGraphics.FromPdfPage(page);
                    y = margin;
                    pageHasText = false;
                }

                double width = page.Width.Point - 2 * margin;
                foreach (string line in Wrap(graphics, paragraph.Text, font, width))
                {
                    if (y + lineHeight > page.Height.Point - margin)
                    {
                        graphics.Dispose();
                        page = pdf.AddPage();
                        graphics = XGraphics.FromPdfPage(page);
                        y = margin;
                    }
                    graphics.DrawString(line, font, XBrushes.Black, new XRect(margin, y, width, lineHeight), XStringFormats.TopLeft);
                    y += lineHeight;
                    pageHasText = true;
                }
            }

            if (page == null)
            {
                pdf.AddPage();
            }
            graphics?.Dispose();
            pdf.Save(output, false);
        }

        // Words are put on a line while they fit; an empty paragraph is one empty line.
        private static IEnumerable<string> Wrap(XGraphics graphics, string text, XFont font, double width)
        {
            string line = string.Empty;
            foreach (string word in text.Split(' ').Where(w => w.Length > 0))
            {
                string longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && graphics.MeasureString(longer, font).Width > width)
                {
                    yield return line;
                    line = word;
                }
                else
                {
                    line = longer;
                }
            }
            yield return line;
        }
    }
}
