/*
 * Checks TWordWork, which builds or opens Word documents and returns them as XML through
 * GetDocXElementComplex. Texts flattens that XML to one string per top element. For a paragraph
 * this is its Range text. For a table it is the first Col paragraph text of each Row, joined by a
 * bar. The first test types a document and reads back its text, font and alignment. The second
 * opens a WordprocessingML 2003 file and reads the same kind of XML from it.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WordWork;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class WordWorkTests
    {
        /// <summary>
        /// A table whose rows hold a and b gives "a|b".
        /// </summary>
        static string[] Texts(XElement e) => e.Elements().Select(x => x.Name == "Table"
            ? string.Join("|", x.Elements("Row").Select(r => (string)r.Element("Col").Element("Paragraph").Element("Range").Element("Text")))
            : (string)x.Element("Range").Element("Text")).ToArray();

        [Fact] // report print to Word (Report.Print.xaml.cs): a formatted line, a one-column table of paragraphs, more text
        public void TypedDocumentReadsBackAsTyped()
        {
            var word = TWordWork.GetWordWork();
            word.AddDocument("");
            // This formatting comes back below as Bold -1, a single underline, Italic 0, size 14,
            // centred and Arial.
            word.TypeText("Title", true, null, true, 14, TWordWork.WdParagraphAlignment.wdAlignParagraphCenter, "Arial");
            word.PressEnter();
            // The table is two rows by one column, and after DeleteRows it still has the two rows
            // counted at the end.
            word.AddTable(2, 1);
            foreach (var text in new[] { "a", "b" })
            {
                word.TypeText(text);
                word.NextCell();
            }
            word.DeleteRows();
            word.PressEnter();
            word.TypeText("end");

            var doc = word.GetDocXElementComplex();
            Assert.Equal(new[] { "Title", "a|b", "", "end" }, Texts(doc));
            var title = doc.Element("Paragraph");
            var font = title.Element("Range").Element("Font");
            // In these attributes Word writes true as -1 and false as 0.
            Assert.Equal(new[] { "-1", "wdUnderlineSingle", "0", "Arial" }, new[] { "Bold", "Underline", "Italic", "FontName" }.Select(a => (string)font.Attribute(a)));
            Assert.Equal(14f, float.Parse((string)font.Attribute("Size")));
            Assert.Equal("wdAlignParagraphCenter", (string)title.Element("ParagraphFormat").Attribute("Alignment"));
            Assert.Equal(2, doc.Element("Table").Elements("Row").Count());
        }

        [Fact] // Word document added to a template (MTemplate.AddWordDocument): a bookmarked paragraph is an input field
        public void OpenedDocumentGivesTheXmlThatReportDataReads()
        {
            // The xml extension is used because the file is WordprocessingML 2003 text.
            string file = NewPath() + ".xml";
            // The file holds a right-aligned bold heading of size 28, a line with a bookmark named
            // Name around its blank, and a one-row table whose second cell has an empty paragraph.
            File.WriteAllText(file, @"<w:wordDocument xmlns:w=""http://schemas.microsoft.com/office/word/2003/wordml"" xmlns:aml=""http://schemas.microsoft.com/aml/2001/core""><w:body>
<w:p><w:pPr><w:jc w:val=""right""/></w:pPr><w:r><w:rPr><w:b/><w:sz w:val=""28""/></w:rPr><w:t>Head</w:t></w:r></w:p>
<w:p><w:r><w:t>Name: </w:t></w:r><aml:annotation aml:id=""0"" w:type=""Word.Bookmark.Start"" w:name=""Name""/><w:r><w:t>___</w:t></w:r><aml:annotation aml:id=""0"" w:type=""Word.Bookmark.End""/></w:p>
<w:tbl><w:tr><w:tc><w:p><w:r><w:t>c1</w:t></w:r></w:p></w:tc><w:tc><w:p/></w:tc></w:tr></w:tbl></w:body></w:wordDocument>");
            var word = TWordWork.GetWordWork();
            // Visible is set to false before the file is opened.
            word.Visible = false;
            word.OpenDocument(file);
            var doc = word.GetDocXElementComplex();
            // The document is closed only after its XML has been taken.
            word.CloseDocument();

            Assert.Equal("Document", doc.Name);
            // The empty second cell still gives an empty text, so the table reads as c1 followed
            // by a bar.
            Assert.Equal(new[] { "Head", "Name: ___", "c1|", "" }, Texts(doc)); // one Row per cell paragraph, as ReportData reads tables
            // The heading is read-only, while the line holding the bookmark is not.
            Assert.Equal(new[] { "true", "false" }, doc.Elements("Paragraph").Take(2).Select(p => (string)p.Attribute("IsReadonly")));
            var head = doc.Element("Paragraph");
            // A jc value of right becomes wdAlignParagraphRight.
            Assert.Equal("wdAlignParagraphRight", (string)head.Element("ParagraphFormat").Attribute("Alignment"));
            Assert.Equal("-1", (string)head.Element("Range").Element("Font").Attribute("Bold"));
            // w:sz counts half-points, so 28 comes back as a font size of 14.
            Assert.Equal(14f, float.Parse((string)head.Element("Range").Element("Font").Attribute("Size")));
        }
    }
}
