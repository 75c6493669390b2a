// Stand-in for Word's own reading and writing of WordprocessingML 2003 files (w:wordDocument):
// paragraphs with one font and an alignment each, tables, bookmarks (aml:annotation).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Word
{
    internal static class WordXml
    {
        private static readonly XNamespace w = "http://schemas.microsoft.com/office/word/2003/wordml";
        private static readonly XNamespace wx = "http://schemas.microsoft.com/office/word/2003/auxHint";
        private static readonly XNamespace aml = "http://schemas.microsoft.com/aml/2001/core";
        private static readonly string[] jc = { "left", "center", "right", "both" };

        public static void Read(Document doc, string fileName)
        {
            var open = new Dictionary<string, Bookmark>();
            Fill(doc, null, XDocument.Load(fileName).Root.Element(w + "body"), doc.Blocks, open);
        }

        /// <summary>Reads the paragraphs and tables of the body or a cell; a table is always followed by a paragraph, as in Word.</summary>
        private static void Fill(Document doc, Cell cell, XElement parent, List<object> blocks, Dictionary<string, Bookmark> open)
        {
            Collect(doc, cell, parent, blocks, open);
            if (blocks.Count == 0)
                blocks.Add(new Paragraph(doc, cell));
            for (int i = 0; i < blocks.Count; i++)
                if (blocks[i] is Table table)
                {
                    if (i + 1 == blocks.Count || !(blocks[i + 1] is Paragraph))
                        blocks.Insert(i + 1, new Paragraph(doc, cell));
                    table.Anchor = (Paragraph)blocks[i + 1];
                }
        }

        private static void Collect(Document doc, Cell cell, XElement parent, List<object> blocks, Dictionary<string, Bookmark> open)
        {
            foreach (var e in parent.Elements())
                if (e.Name == w + "p")
                    blocks.Add(ReadParagraph(doc, cell, e, open));
                else if (e.Name == w + "tbl")
                {
                    var table = new Table(null);
                    foreach (var tr in e.Elements(w + "tr"))
                    {
                        var row = new Row(table, 0, null);
                        foreach (var tc in tr.Elements(w + "tc"))
                        {
                            var c = new Cell(row);
                            Fill(doc, c, tc, c.Blocks, open);
                            row.CellList.Add(c);
                        }
                        table.RowList.Add(row);
                    }
                    blocks.Add(table);
                }
                else
                    Collect(doc, cell, e, blocks, open);   // sections and other wrappers
        }

        private static Paragraph ReadParagraph(Document doc, Cell cell, XElement e, Dictionary<string, Bookmark> open)
        {
            var p = new Paragraph(doc, cell);
            var pPr = e.Element(w + "pPr");
            p.Alignment = (WdParagraphAlignment)Math.Max(0, Array.IndexOf(jc, (string)pPr?.Element(w + "jc")?.Attribute(w + "val")));
            // Only the first run's properties are read, so a paragraph whose runs use different
            // fonts in Word comes back here with one font.
            var rPr = e.Descendants(w + "rPr").FirstOrDefault(x => x.Parent != pPr) ?? pPr?.Element(w + "rPr");
            if (rPr != null)
            {
                Font f = p.FontData;
                f.Name = (string)rPr.Element(w + "rFonts")?.Attribute(w + "ascii") ?? (string)rPr.Element(wx + "font")?.Attribute(wx + "val") ?? f.Name;
                f.Size = rPr.Element(w + "sz") != null ? (int)rPr.Element(w + "sz").Attribute(w + "val") / 2f : f.Size;
                f.Bold = On(rPr.Element(w + "b")) ? -1 : 0;
                f.Italic = On(rPr.Element(w + "i")) ? -1 : 0;
                string u = (string)rPr.Element(w + "u")?.Attribute(w + "val");
                f.Underline = u == null || u == "none" ? WdUnderline.wdUnderlineNone : WdUnderline.wdUnderlineSingle;
            }
            var text = new StringBuilder();
            // Only w:t and w:tab give text; line breaks (w:br, w:cr), symbols and field results
            // are dropped, all of which Word would keep.
            foreach (var x in e.Elements().Where(x => x != pPr).SelectMany(x => x.DescendantsAndSelf()))
                if (x.Name == w + "t")
                    text.Append(x.Value);
                else if (x.Name == w + "tab")
                    text.Append('\t');
                else if (x.Name == aml + "annotation" && (string)x.Attribute(w + "type") == "Word.Bookmark.Start")
                    open[(string)x.Attribute(aml + "id")] = new Bookmark((string)x.Attribute(w + "name"), p, text.Length, 0);
                else if (x.Name == aml + "annotation" && open.TryGetValue((string)x.Attribute(aml + "id") ?? "", out var mark))
                {
                    // a bookmark ending in a later paragraph is cut at the end of its first one
                    doc.Marks.Add(new Bookmark(mark.Name, mark.P, mark.Start, mark.P == p ? text.Length : mark.P.Text.Length));
                    open.Remove((string)x.Attribute(aml + "id"));
                }
            p.Text = text.ToString();
            return p;
        }

        private static bool On(XElement e)
        {
            return e != null && !new[] { "off", "0", "false" }.Contains((string)e.Attribute(w + "val"));
        }

        public static XDocument Write(Document doc)
        {
            int id = 0;
            IEnumerable<XElement> blocks(List<object> list) => list.Select(b => b is Table t
                ? new XElement(w + "tbl", t.RowList.Select(r => new XElement(w + "tr", r.CellList.Select(c => new XElement(w + "tc", blocks(c.Blocks))))))
                : paragraph((Paragraph)b)).ToList();
            XElement paragraph(Paragraph p)
            {
                // Each paragraph is written with its alignment and one run format taken from its
                // single font, with no styles or document properties beside the body.
                var x = new XElement(w + "p", new XElement(w + "pPr", new XElement(w + "jc", new XAttribute(w + "val", jc[(int)p.Alignment])), RPr(p.FontData)));
                var marks = doc.Marks.Where(b => b.P == p).SelectMany(b =>
                {
                    int n = id++;
                    return new[] { (At: b.Start, Mark: Annotation(n, "Start", b.Name)), (At: b.End, Mark: Annotation(n, "End", null)) };
                }).OrderBy(m => m.At).ToList();
                int from = 0;
                foreach (var m in marks)
                {
                    int to = Math.Min(m.At, p.Text.Length);
                    x.Add(Run(p, p.Text.Substring(from, to - from)), m.Mark);
                    from = to;
                }
                x.Add(Run(p, p.Text.Substring(from)));
                return x;
            }
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                new XProcessingInstruction("mso-application", "progid=\"Word.Document\""),
                new XElement(w + "wordDocument", new XAttribute(XNamespace.Xmlns + "w", w.NamespaceName), new XAttribute(XNamespace.Xmlns + "aml", aml.NamespaceName),
                    new XElement(w + "body", blocks(doc.Blocks))));
        }

        private static XElement Run(Paragraph p, string text)
        {
            return text.Length == 0 ? null : new XElement(w + "r", RPr(p.FontData), new XElement(w + "t", text));
        }

        private static XElement RPr(Font f)
        {
            return new XElement(w + "rPr",
                new XElement(w + "rFonts", new XAttribute(w + "ascii", f.Name), new XAttribute(w + "h-ansi", f.Name), new XAttribute(w + "cs", f.Name)),
                f.Bold != 0 ? new XElement(w + "b") : null,
                f.Italic != 0 ? new XElement(w + "i") : null,
                new XElement(w + "sz", new XAttribute(w + "val", (int)Math.Round(f.Size * 2))),
                new XElement(w + "u", new XAttribute(w + "val", f.Underline == WdUnderline.wdUnderlineNone ? "none" : "single")));
        }

        private static XElement Annotation(int id, string kind, string name)
        {
            return new XElement(aml + "annotation", new XAttribute(aml + "id", id), new XAttribute(w + "type", "Word.Bookmark." + kind),
                name != null ? new XAttribute(w + "name", name) : null);
        }
    }
}
