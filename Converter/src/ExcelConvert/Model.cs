/*
 * Holds one sheet's data and converts it to and from a "Model" XML element. IsWord selects between
 * two shapes. A Word model writes only the sheet name, the flag and a raw document element. A
 * sheet model writes Rows, Columns, Dimensions, a Cells list and a ConditionalFormattings list,
 * and each child uses its own ToXElement and Parse. Parse reads whatever parts are present,
 * whichever shape they belong to, under a static lock.
 */
namespace Converter.ExcelConvert
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Contracts;
    using Dimension;
    using Shared.Base;

    /// <summary>
    /// 시트 단위 모델(Dimension 데이터)
    /// </summary>
    public class Model : BasePropertyChanged, IToXElement
    {
        private int _rows;
        public int Rows
        {
            get { return _rows; }
            set
            {
                _rows = value;
                RaisePropertyChanged("Rows");
            }
        }

        private int _columns;
        public int Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                RaisePropertyChanged("Columns");
            }
        }

        private string _sheetName;
        public string SheetName
        {
            get { return _sheetName; }
            set
            {
                _sheetName = value;
                RaisePropertyChanged("SheetName");
            }
        }

        private bool _isWord;
        /// <summary>
        /// Word 파일 여부
        /// </summary>
        public bool IsWord
        {
            get { return _isWord; }
            set
            {
                _isWord = value;
                RaisePropertyChanged("IsWord");
            }
        }

        /// <summary>
        /// 셀 병합 모델
        /// </summary>
        public Dimension.Dimensions Dimensions
        {
            get { return _dimensions; }
            set
            {
                _dimensions = value;
                RaisePropertyChanged("Dimensions");
            }
        }
        private Dimensions _dimensions;

        public XElement WordElement { get; set; }

        public TableInfo TableInfo { get; set; }
        /// <summary>
        /// Model 안에 표현되는 셀 값
        /// </summary>
        public List<CellTemplate> Cells { get; set; }

        /// <summary>
        /// 조건부 서식 표현 값
        /// </summary>
        public List<ConditionalFormatting> ConditionalFormattings { get; set; }

        public XElement ToXElement()
        {
            var xml = new XElement("Model");

            if (SheetName != null) xml.Add(new XAttribute("SheetName", SheetName));

            // When IsWord is true, Rows, Columns, Dimensions, Cells and ConditionalFormattings are
            // not written even if they are set. The IsWord attribute appears only when it is true,
            // and Parse reads its absence as false.
            if (IsWord)
            {
                xml.Add(new XAttribute("IsWord", IsWord));
                // Parse looks for this element under the name "Document", so it is read back only
                // if it carries that name.
                if (WordElement != null) xml.Add(WordElement);
            }
            else
            {
                // Both values are written for every sheet model, even when they are zero.
                xml.Add(new XAttribute("Rows", Rows));
                xml.Add(new XAttribute("Columns", Columns));

                if (Dimensions != null) xml.Add(Dimensions.ToXElement());

                // An empty list still writes an empty Cells element, and Parse turns that into an
                // empty list rather than null.
                if (Cells != null)
                {
                    var cells = new XElement("Cells");
                    foreach (var cell in Cells)
                        cells.Add(cell.ToXElement());
                    xml.Add(cells);
                }

                if (ConditionalFormattings != null)
                {
                    var formattings = new XElement("ConditionalFormattings");
                    foreach (var formatting in ConditionalFormattings)
                        formattings.Add(formatting.ToXElement());
                    xml.Add(formattings);
                }
            }
            return xml;
        }

        public static Model Parse(XElement e)
        {
            lock (__locker)
            {
                var instance = new Model();

                if (e.Attribute("SheetName") != null) instance.SheetName = e.Attribute("SheetName").Value;
                // int.Parse throws FormatException when the value is not an integer.
                if (e.Attribute("Rows") != null) instance.Rows = int.Parse(e.Attribute("Rows").Value);
                if (e.Attribute("Columns") != null) instance.Columns = int.Parse(e.Attribute("Columns").Value);

                // The value is set explicitly so that a missing attribute means a sheet model.
                // bool.Parse accepts "True" and "False", which is what ToXElement writes.
                instance.IsWord = false;
                if (e.Attribute("IsWord") != null) instance.IsWord = bool.Parse(e.Attribute("IsWord").Value);
                // This refers to e's own "Document" child, which stays attached to e. It is null
                // when that child is missing.
                if (instance.IsWord) instance.WordElement = e.Element("Document");

                // Dimensions, Cells and ConditionalFormattings are parsed even for a Word model,
                // although ToXElement never writes them for one.
                if (e.Element("Dimensions") != null) instance.Dimensions = Dimension.Dimensions.Parse(e.Element("Dimensions"));

                // TableInfo is never read here, so it is lost on a write and parse round trip.
                if (e.Element("Cells") != null)
                {
                    instance.Cells = new List<CellTemplate>();

                    // Only children named "Cell" are read, and any other children under Cells are
                    // ignored.
                    foreach (var cellXML in e.Element("Cells").Elements("Cell"))
                        instance.Cells.Add(CellTemplate.Parse(cellXML));
                }
                if (e.Element("ConditionalFormattings") != null)
                {
                    instance.ConditionalFormattings = new List<ConditionalFormatting>();
                    foreach (var formattingXML in e.Element("ConditionalFormattings").Elements("ConditionalFormatting"))
                        instance.ConditionalFormattings.Add(ConditionalFormatting.Parse(formattingXML));
                }
                return instance;
            }
        }

        private static readonly object __locker = new object();
    }
}
