// Stand-in of Telerik's HtmlFormatProvider (not the real suite), written from its callers: Import reads the text
// and the simple block tags of HTML (p, div and headings end a paragraph, br starts a new one, table rows and
// cells become a table); other tags are dropped and their text kept; style, script, head and comments are
// skipped; entities are decoded and runs of white space become one space.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders.Html
{
    /// <summary>
    /// Import tokenizes the HTML once comments and style, script and head elements are cut out,
    /// building one section; a stack holds the block list to go back to when each table closes, and
    /// a cell tag makes that cell's blocks the current list. Unlike Telerik's provider, no
    /// formatting is kept.
    /// </summary>
    public class HtmlFormatProvider
    {
        private static readonly Regex Skipped = new Regex(@"<!--.*?-->|<(style|script|head)\b[^>]*>.*?</\1\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Tokens = new Regex(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)[^>]*>|[^<]+|<", RegexOptions.Singleline);

        public RadDocument Import(string html)
        {
            RadDocument document = new RadDocument();
            Section section = new Section();
            document.Sections.Add(section);

            List<Block> container = section.Blocks;
            // The containers around each open table, to go back to when it closes.
            Stack<KeyValuePair<Table, List<Block>>> tables = new Stack<KeyValuePair<Table, List<Block>>>();
            Paragraph paragraph = null;

            foreach (Match token in Tokens.Matches(Skipped.Replace(html ?? string.Empty, string.Empty)))
            {
                if (!token.Groups[2].Success)
                {
                    string text = Regex.Replace(WebUtility.HtmlDecode(token.Value), @"\s+", " ");
                    if (paragraph == null && text.Trim().Length == 0)
                    {
                        continue;
                    }
                    if (paragraph == null)
                    {
                        paragraph = new Paragraph();
                        container.Add(paragraph);
                        text = text.TrimStart();
                    }
                    paragraph.Inlines.Add(new Span(text));
                    continue;
                }

                bool closing = token.Groups[1].Value == "/";
                switch (token.Groups[2].Value.ToLowerInvariant())
                {
                    case "p":
                    case "div":
                    case "h1":
                    case "h2":
                    case "h3":
                    case "h4":
                    case "h5":
                    case "h6":
                        paragraph = null;
                        break;
                    case "br":
                        if (paragraph == null)
                        {
                            container.Add(new Paragraph());
                        }
                        paragraph = null;
                        break;
                    case "table":
                        paragraph = null;
                        if (!closing)
                        {
                            Table table = new Table();
                            container.Add(table);
                            tables.Push(new KeyValuePair<Table, List<Block>>(table, container));
                        }
                        else if (tables.Count > 0)
                        {
                            container = tables.Pop().Value;
                        }
                        break;
                    case "tr":
                        paragraph = null;
                        if (!closing && tables.Count > 0)
                        {
                            tables.Peek().Key.Rows.Add(new TableRow());
                        }
                        break;
                    case "td":
                    case "th":
                        paragraph = null;
                        if (!closing && tables.Count > 0)
                        {
                            Table table = tables.Peek().Key;
                            if (table.Rows.Count == 0)
                            {
                                table.Rows.Add(new TableRow());
                            }
                            TableCell cell = new TableCell();
                            table.Rows.Last().Cells.Add(cell);
                            container = cell.Blocks;
                        }
                        break;
                }
            }

            return document;
        }
    }
}
