// Stand-in of Telerik's DocxFormatProvider (not the real suite), written from its caller: Export writes the
// document's paragraphs (header, sections with table cells row by row, footer) in order as Word paragraphs
// with DocumentFormat.OpenXml; a paragraph holding a page break starts with a page break.
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Telerik.Windows.Documents.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Telerik.Windows.Documents.FormatProviders.OpenXml.Docx
{
    public class DocxFormatProvider
    {
        public void Export(RadDocument document, Stream output)
        {
            using (WordprocessingDocument word = WordprocessingDocument.Create(output, WordprocessingDocumentType.Document))
            {
                W.Body body = new W.Body();
                foreach (Paragraph paragraph in document.ParagraphsInOrder())
                {
                    W.Paragraph wordParagraph = new W.Paragraph();
                    if (paragraph.HasPageBreak)
                    {
                        wordParagraph.Append(new W.Run(new W.Break { Type = W.BreakValues.Page }));
                    }
                    wordParagraph.Append(new W.Run(new W.Text(paragraph.Text) { Space = SpaceProcessingModeValues.Preserve }));
                    body.Append(wordParagraph);
                }

                MainDocumentPart main = word.AddMainDocumentPart();
                main.Document = new W.Document(body);
            }
        }
    }
}
