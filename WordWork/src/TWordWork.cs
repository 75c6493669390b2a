using System;
using System.Linq;
using System.Xml.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace WordWork
{
    /// <summary>
    /// Word automation for printing to Word and for reading Word documents into templates. Every
    /// GetWordWork starts its own Word; text is typed at the selection of the current document, as a
    /// user would type it.
    /// </summary>
    public class TWordWork
    {
        /// <summary>
        /// Paragraph alignment, numbered as Word's; callers parse it by name from
        /// ReportData.Style_.SetHorizontalAlignment(..., true).
        /// </summary>
        public enum WdParagraphAlignment
        {
            wdAlignParagraphLeft = 0,
            wdAlignParagraphCenter = 1,
            wdAlignParagraphRight = 2,
            wdAlignParagraphJustify = 3
        }

        private readonly Word.Application m_word = new Word.ApplicationClass();
        private Word.Document m_document;
        private object missing = Type.Missing;

        private TWordWork()
        {
        }

        public static TWordWork GetWordWork()
        {
            return new TWordWork();
        }

        public bool Visible
        {
            get { return m_word.Visible; }
            set { m_word.Visible = value; }
        }

        /// <summary>
        /// A new document based on the template file; an empty name gives a blank document.
        /// </summary>
        public void AddDocument(string template)
        {
            object tmpl = string.IsNullOrEmpty(template) ? Type.Missing : template;
            object visible = true;
            m_document = m_word.Documents.Add(ref tmpl, ref missing, ref missing, ref visible);
        }

        /// <summary>
        /// Opens the file read-only.
        /// </summary>
        public void OpenDocument(string fileName)
        {
            object fn = fileName;
            object readOnly = true;
            object addToRecent = false;
            m_document = m_word.Documents.Open(ref fn, ref missing, ref readOnly, ref addToRecent, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing);
        }

        /// <summary>
        /// Closes the document without saving. A hidden Word left without documents is quit, as no user
        /// could reach it.
        /// </summary>
        public void CloseDocument()
        {
            object saveChanges = false;
            m_document.Close(ref saveChanges, ref missing, ref missing);
            m_document = null;
            if (!m_word.Visible && m_word.Documents.Count == 0)
                m_word.Quit(ref saveChanges, ref missing, ref missing);
        }

        public void TypeText(string text)
        {
            m_word.Selection.TypeText(text);
        }

        /// <summary>
        /// Types the text with the given format; null values, a size not above 0 and an empty font
        /// family keep the current format. The format stays for the text typed after it.
        /// </summary>
        public void TypeText(string text, bool? bold, bool? italic, bool? underline, float fontSize, object alignment, string fontFamily)
        {
            Word.Selection selection = m_word.Selection;
            if (bold.HasValue)
                selection.Font.Bold = bold.Value ? -1 : 0;
            if (italic.HasValue)
                selection.Font.Italic = italic.Value ? -1 : 0;
            if (underline.HasValue)
                selection.Font.Underline = underline.Value ? Word.WdUnderline.wdUnderlineSingle : Word.WdUnderline.wdUnderlineNone;
            if (fontSize > 0)
                selection.Font.Size = fontSize;
            if (!string.IsNullOrEmpty(fontFamily))
                selection.Font.Name = fontFamily;
            if (alignment != null)
                selection.ParagraphFormat.Alignment = (Word.WdParagraphAlignment)Convert.ToInt32(alignment);
            selection.TypeText(text);
        }

        public void PressEnter()
        {
            m_word.Selection.TypeParagraph();
        }

        /// <summary>
        /// Inserts a table at the selection; typing goes on in its first cell.
        /// </summary>
        public void AddTable(int rows, int columns)
        {
            m_document.Tables.Add(m_word.Selection.Range, rows, columns);
        }

        /// <summary>
        /// Moves to the next cell; from the last cell Word adds a new row.
        /// </summary>
        public void NextCell()
        {
            object unit = Word.WdUnits.wdCell;
            object count = 1;
            m_word.Selection.MoveRight(ref unit, ref count, ref missing);
        }

        /// <summary>
        /// Deletes the table row of the selection.
        /// </summary>
        public void DeleteRows()
        {
            m_word.Selection.Rows.Delete();
        }

        /// <summary>
        /// The document as XML, read back by ReportData.Model: a Document element holding, in order, a
        /// Paragraph for each paragraph and a Table (Row, Col, Paragraph) for each table. A paragraph
        /// holding a bookmark is a field to fill in (IsReadonly false); the others are fixed text.
        /// </summary>
        public XElement GetDocXElementComplex()
        {
            var root = new XElement("Document");
            Word.Paragraphs paragraphs = m_document.Paragraphs;
            for (int i = 1; i <= paragraphs.Count; i++)
            {
                Word.Range range = paragraphs[i].Range;
                if (range.Tables.Count == 0)
                {
                    root.Add(GetParagraphXElement(paragraphs[i]));
                    continue;
                }
                // The table is written whole at its first paragraph, and its other paragraphs are skipped.
                // Each paragraph of its cells, row by row, becomes a Row with one Col: the form
                // ReportData.ParagraphOrTable reads (one paragraph a row) and writes back.
                Word.Table table = range.Tables[1];
                root.Add(new XElement("Table", table.Rows.Cast<Word.Row>().SelectMany(row => row.Cells.Cast<Word.Cell>())
                    .SelectMany(cell => cell.Range.Paragraphs.Cast<Word.Paragraph>())
                    .Select(p => new XElement("Row", new XElement("Col", GetParagraphXElement(p))))));
                i += table.Range.Paragraphs.Count - 1;
            }
            return root;
        }

        private static XElement GetParagraphXElement(Word.Paragraph paragraph)
        {
            Word.Range range = paragraph.Range;
            Word.Font font = range.Font;
            return new XElement("Paragraph",
                new XAttribute("IsReadonly", range.Bookmarks.Count == 0),
                new XElement("Range",
                    // Word ends a paragraph's text with "\r", and a cell's with "\r\a".
                    new XElement("Text", range.Text.TrimEnd('\r', '\a')),
                    new XElement("Font",
                        // in the current culture, as ReportData reads it
                        new XAttribute("Size", font.Size.ToString()),
                        new XAttribute("Bold", font.Bold),
                        new XAttribute("Underline", font.Underline),
                        new XAttribute("Italic", font.Italic),
                        new XAttribute("FontName", font.Name))),
                new XElement("ParagraphFormat", new XAttribute("Alignment", paragraph.Alignment)));
        }
    }
}
