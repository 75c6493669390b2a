/*
 * Holds one sheet of a report, either as a worksheet or as a Word-style document, read from an XML
 * node and written back to one. The constructor reads the sheet attributes first, and the IsWord
 * flag then picks the branch. In the Word branch, document children become ParagraphOrTables.
 * Otherwise the dimension, cell and conditional formatting lists are filled. AddToXml follows the
 * same branching, so a saved node reads back into the same shape. GetParagraph searches the parsed
 * document content. Each Cell is built with this model as its parent and the style list passed to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;

namespace ReportData
{
    public class Model
    {
        // смотрим Utils.Extensions.SetOwner
        internal object owner;

        /// <summary>
        /// Наименование элемента в иксельной книге
        /// </summary>
        public string SheetName { get; set; }
        /// <summary>
        /// Кол-во записей в модели
        /// </summary>
        public int Rows { get; set; }
        /// <summary>
        /// Кол-во колонок в модели
        /// </summary>
        public int Columns { get; set; }
        /// <summary>
        /// Записи модели
        /// </summary>
        public List<Cell> Cells { get; set; }
        /// <summary>
        /// Условное форматирование
        /// </summary>
        public List<ConditionalFormatting> ConditionalFormattings { get; set; }
        /// <summary>
        /// Файл содержит ссылку  или внедрен в него содержимое файла Microsoft Word. Файлы Excel, PowerPoint и XPS в этот унаследованный тип данных не включены.
        /// </summary>
        public bool IsWord { get; set; }
        /// <summary>
        /// Содержимое документа
        /// </summary>
        public List<ParagraphOrTable> ParagraphOrTables { get; set; }
        /// <summary>
        /// Изменения высоты ряда и ширины колонки
        /// </summary>
        public List<Dimension> DColumn { get; set; }
        /// <summary>
        /// Row heights, read from Dimensions/Rows/Row. Like DColumn, it is only created for sheets
        /// that are not Word documents.
        /// </summary>
        public List<Dimension> DRow { get; set; }
        /// <summary>
        /// A sheet with no cell to fill in.
        /// </summary>
        public bool IsReadonly { get { return Cells == null || Cells.All(o => o.IsReadonly); } }
        /// <summary>
        /// Конвертирует xml-узел в объект отчета
        /// </summary>
        /// <param name="_node"></param>
        public Model(object _owner, XmlNode _node, List<Style_> _styles)
        {
            owner = _owner;
            #region IsWord
            // Missing attributes keep their defaults: zero rows and columns, a null SheetName and
            // IsWord false. A node without attributes is therefore parsed as a worksheet.
            if (_node.Attributes != null)
            {
                if (_node.Attributes["Rows"] != null) Rows = Utils.Extensions.ToInt(_node.Attributes["Rows"].Value);
                if (_node.Attributes["Columns"] != null) Columns = Utils.Extensions.ToInt(_node.Attributes["Columns"].Value);
                if (_node.Attributes["SheetName"] != null) SheetName = _node.Attributes["SheetName"].Value;
                if (_node.Attributes["IsWord"] != null) IsWord = Convert.ToBoolean(_node.Attributes["IsWord"].Value);
            }
            #endregion
            // Word and worksheet content are exclusive. A Word model leaves Cells, DColumn, DRow
            // and ConditionalFormattings null, and a worksheet model leaves ParagraphOrTables
            // null. ParagraphOrTables also stays null when the Document node is missing.
            if (IsWord)
            {
                XmlNode xmlDocument = _node.SelectSingleNode("Document");
                if (xmlDocument != null)
                {
                    // Ids follow document order from zero, so the third child of Document gets id
                    // 2. Every child node is taken, whatever its element name.
                    int id = 0;
                    ParagraphOrTables = new List<ParagraphOrTable>();
                    foreach (XmlNode item in xmlDocument.ChildNodes)
                    {
                        ParagraphOrTables.Add(new ParagraphOrTable(item, id));
                        id++;
                    }
                }
            }
            else
            {
                #region Dimensions
                // Both lists are created even when no Dimensions node exists, so AddToXml can read
                // their counts without a null check.
                DColumn = new List<Dimension>();
                DRow = new List<Dimension>();
                XmlNode xmlDimensions = _node.SelectSingleNode("Dimensions");
                if (xmlDimensions != null)
                {
                    XmlNode xmlColumns = xmlDimensions.SelectSingleNode("Columns");

                    if (xmlColumns != null)
                    {
                        XmlNodeList xmlColumn = xmlColumns.SelectNodes("Column");
                        if (xmlColumn != null)
                            foreach (XmlNode item in xmlColumn)
                            {
                                if (item != null)
                                {
                                    DColumn.Add(new Dimension(item, "Column"));
                                }
                            }
                    }
                    XmlNode xmlRows = xmlDimensions.SelectSingleNode("Rows");
                    if (xmlRows != null)
                    {
                        XmlNodeList xmlRow = xmlRows.SelectNodes("Row");
                        if (xmlRow != null)
                            foreach (XmlNode item in xmlRow)
                            {
                                if (item != null)
                                {
                                    DRow.Add(new Dimension(item, "Row"));
                                }
                            }
                    }
                }
                #endregion
                // Created before parsing, so an absent Cells node yields an empty list rather than
                // null, and IsReadonly then reports true.
                Cells = new List<Cell>();
                #region Cells
                XmlNode xmlCells = _node.SelectSingleNode("Cells");
                if (xmlCells != null)
                {
                    XmlNodeList xmlCell = xmlCells.SelectNodes("Cell");
                    if (xmlCell != null)
                        foreach (XmlNode item in xmlCell)
                        {
                            if (item != null)
                            {
                                // Each cell gets this model as its parent and the shared style
                                // list, so the caller's styles must be loaded before the model is
                                // built.
                                Cells.Add(new Cell(this, item, _styles));
                            }
                        }
                }
                #endregion
                #region ConditionalFormattings
                ConditionalFormattings = new List<ConditionalFormatting>();
                XmlNode xmlCoFormattings = _node.SelectSingleNode("ConditionalFormattings");
                // Every child node is converted regardless of its element name, while AddToXml
                // writes them all back as ConditionalFormatting elements.
                if (xmlCoFormattings != null && xmlCoFormattings.ChildNodes.Count > 0)
                    foreach (XmlNode item in xmlCoFormattings)
                    {
                        if (item != null)
                            ConditionalFormattings.Add(new ConditionalFormatting(item));
                    }
                #endregion

            }
        }
        /// <summary>
        /// Конвертирует и добавляет объект отчета в xml-узел (Сохранение отчета)
        /// </summary>
        /// <param name="_node"></param>
        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            // Attributes are written only for set values: Rows and Columns when above zero, and
            // IsWord only when true. A false flag is stored by its absence and reads back as
            // false.
            if (SheetName != null)
                BaseReportObj.AddAttributes(_doc, _node, "SheetName", SheetName);
            if (Rows > 0)
                BaseReportObj.AddAttributes(_doc, _node, "Rows", Rows.ToString());
            if (Columns > 0)
                BaseReportObj.AddAttributes(_doc, _node, "Columns", Columns.ToString());
            if (IsWord)
                BaseReportObj.AddAttributes(_doc, _node, "IsWord", IsWord.ToString());
            if (IsWord)
            {
                XmlNode xmlDocument = BaseReportObj.AddElement(_doc, _node, "Document");
                foreach (ParagraphOrTable _parOrTab in ParagraphOrTables)
                    _parOrTab.AddToXml(_doc, xmlDocument);
            }
            else
            {
                #region Dimensions
                // The Dimensions element is always written, even when empty. Rows comes before
                // Columns, which does not matter on load because the constructor finds each by
                // name.
                XmlNode xmlDimensions = BaseReportObj.AddElement(_doc, _node, "Dimensions");

                if (DRow.Count > 0)
                {
                    XmlNode xmlRows = BaseReportObj.AddElement(_doc, xmlDimensions, "Rows");
                    foreach (Dimension item in DRow)
                    {
                        item.AddToXml(_doc, xmlRows);
                    }
                }
                if (DColumn.Count > 0)
                {
                    XmlNode xmlColumns = BaseReportObj.AddElement(_doc, xmlDimensions, "Columns");
                    foreach (Dimension item in DColumn)
                    {
                        item.AddToXml(_doc, xmlColumns);
                    }
                }
                #endregion
                #region Cells
                XmlNode xmlCells = BaseReportObj.AddElement(_doc, _node, "Cells");
                foreach (Cell cell in Cells)
                {
                    // A Cell element is created here and filled by the cell. This matches the
                    // constructor, which hands each Cell element straight to the Cell constructor.
                    XmlNode xmlCell = BaseReportObj.AddElement(_doc, xmlCells, "Cell");
                    cell.AddToXml(_doc, xmlCell);
                }
                #endregion
                #region ConditionalFormattings
                // Unlike Dimensions and Cells, the ConditionalFormattings element is left out when
                // the list is null or empty.
                if (ConditionalFormattings != null && ConditionalFormattings.Count > 0)
                {
                    XmlNode xmlCoFormattings = BaseReportObj.AddElement(_doc, _node, "ConditionalFormattings");
                    foreach (ConditionalFormatting item in ConditionalFormattings)
                    {
                        XmlNode xmlCoFormatting = BaseReportObj.AddElement(_doc, xmlCoFormattings, "ConditionalFormatting");
                        item.AddToXml(_doc, xmlCoFormatting);
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Получает Параграф из Документа
        /// </summary>
        /// <param name="_number"></param>
        /// <returns></returns>
        public Paragraph GetParagraph(string _number)
        {
            // Returns null when nothing matches. The first character of _number is dropped before
            // comparing, so "x3" looks for Number "3".
            Paragraph paragraph = null;
            // A number with a dot is searched in the Paragraphs of table entries (those whose
            // Paragraph is null), stopping at the first table that contains it. Without a dot,
            // only top-level paragraphs are compared. For example, "x2.1" compares "2.1" against
            // paragraphs inside tables.
            if (_number.Contains("."))
            {
                foreach (ParagraphOrTable item in ParagraphOrTables.Where(o => o.Paragraph == null))
                {
                    paragraph = item.Paragraphs.FirstOrDefault(o => o.Number == _number.Substring(1));
                    if (paragraph != null)
                        break;
                }
            }
            else
            {
                ParagraphOrTable po = ParagraphOrTables.FirstOrDefault(o => o.Paragraph != null && o.Paragraph.Number == _number.Substring(1));
                if (po != null) paragraph = po.Paragraph;
            }
            return paragraph;
        }
    }
}
