/*
 * Holds an Excel cell position as optional 1-based row and column plus an arbitrary value, raising
 * a change notification on every set. Cells are read from a Cell XML element or from text such as
 * "R2C8", and written back to XML or to that same text form. Equality compares row, column and the
 * value's string form, so a value read back from XML as text still matches the original int. Both
 * Parse overloads share one static lock.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Contracts;
using Converter.Support;
using Shared.Base;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Описывает координаты ячейки в EXCEL и значение. Координаты - строка и колонка, значения счетаются с единицы
    /// </summary>
    public class Cell : BasePropertyChanged, IToXElement
    {
        private static object __locker = new object();
        #region Private Fields
        private int? _row;
        private int? _col;
        object _value;
        #endregion

        #region Public Properties

        /// <summary>
        /// Номер строки
        /// </summary>
        public int? Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Номер колонки
        /// </summary>
        public int? Col
        {
            get { return _col; }
            set
            {
                _col = value;
                RaisePropertyChanged("Col");
            }
        }

        /// <summary>
        /// Значение ячейки
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
        #endregion

        #region Constructor
        public Cell()
        {
            // Both coordinates start as null, meaning unset; ToString then prints no number for
            // them.
            Row = default(int?);
            Col = default(int?);
        }

        /// <summary>
        /// Клонирование ячейки
        /// </summary>
        /// <returns></returns>
        public Cell Clone()
        {
            return new Cell()
            {
                Col = Col,
                Row = Row,
                Value = Value
            };
        }
        /// <summary>
        /// Разбор XML структуры
        /// Формат Xml:
        /// <Cell Row="val" Col="val">
        /// Any data
        /// </Cell>
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static Cell Parse(XElement e)
        {
            lock (__locker)
            {
                Cell cell = new Cell();
                // Row and Col must be integer text when present; int.Parse throws otherwise.
                if (e.Attribute("Row") != null)
                    cell.Row = int.Parse(e.Attribute("Row").Value);
                if (e.Attribute("Col") != null)
                    cell.Col = int.Parse(e.Attribute("Col").Value);
                // The value is the element's combined text content, an empty string for an element
                // with no text, so it is always stored as a string.
                if (e.Value != null)
                    cell.Value = e.Value;

                return cell;
            }
        }

        #region Parse Cell, where: R2C8
        /// <summary>
        /// Из строки формирует структуру Cell
        /// </summary>
        /// <param name="str">строка к примеру  "R2C8"</param>
        /// <returns></returns>
        public static Cell Parse(string str)
        {
            lock (__locker)
            {
                Cell cell = new Cell();
                // Both letters must appear somewhere: "R5" alone throws even though it names a
                // row.
                if (!str.Contains('R') || !str.Contains('C'))
                    throw new InvalidOperationException(string.Format("Invalid Cell format \"{0}\"", str));

                // Splitting on "C" with empty entries dropped: "R2C8" gives ["R2","8"] for row 2,
                // col 8; "R5C" gives ["R5"] for row 5 and no column; "RC8" gives ["R","8"] for col
                // 8 only.
                string[] strArr = str.Split(new string[] { "C" }, StringSplitOptions.RemoveEmptyEntries);
                // More than two parts, as in "R1C2C3", match neither branch and yield a cell with
                // nothing set.
                if (strArr.Length == 1)
                {
                    string s = strArr[0];
                    // A lone "R" holds no digits, so the row stays null.
                    if (s.Length > 1)
                    {
                        s = s.Replace("R", "");
                        if (s.Length > 0)
                            cell.Row = int.Parse(s);
                    }
                }
                else if (strArr.Length == 2)
                {
                    string sRow = strArr[0];
                    if (sRow.Length > 1)
                    {
                        sRow = sRow.Replace("R", "");
                        if (sRow.Length > 0)
                            cell.Row = int.Parse(sRow);
                    }

                    string sCol = strArr[1];
                    // The column text must be plain digits; "R2C8x" makes int.Parse throw.
                    if (sCol.Length > 0)
                    {
                        cell.Col = int.Parse(sCol);
                    }
                }

                return cell;
            }
        }
        #endregion

        /// <summary>
        /// Values are compared through ToString, so int 5 and string "5" count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Cell))
                return false;

            var val = obj as Cell;
            return ((val.Col == Col) && (val.Row == Row) && isValueEquals(val.Value, Value));
        }

        /// <summary>
        /// Two nulls are equal; one null against a non-null is not.
        /// </summary>
        private bool isValueEquals(object v1, object v2)
        {
            if (v1 == null && v2 == null)
                return true;
            else if (v1 != null && v2 == null)
                return false;
            else if (v1 == null && v2 != null)
                return false;
            else if (v1 != null && v2 != null)
                return v1.ToString() == v2.ToString();

            return false;
        }

        public override string ToString()
        {
            // Unset coordinates print as nothing, giving forms like "RC" or "R5C" that
            // Parse(string) reads back to the same position.
            return string.Format("R{0}C{1}", (!Row.HasValue ? "" : Row.Value.ToString()), (!Col.HasValue ? "" : Col.Value.ToString()));
        }

        public System.Xml.Linq.XElement ToXElement()
        {
            XElement cellElem = new XElement("Cell");

            // Only set coordinates become attributes, matching Parse(XElement), which leaves
            // missing ones null.
            if (Col.HasValue)
                cellElem.Add(new XAttribute("Col", Col.Value));

            if (Row.HasValue)
                cellElem.Add(new XAttribute("Row", Row.Value));

            // A null value writes no text; any other is stored as its ToString form, so a round
            // trip turns numbers into strings.
            if (Value != null)
                cellElem.Value = Value.ToString();

            return cellElem;
        }
        #endregion
    }
}
