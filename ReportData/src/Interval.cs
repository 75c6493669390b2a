/*
 * Describes a calculation interval whose start, end and present points are day-and-month pairs
 * without a year, plus an integer key and the key of a preceding interval. The XML constructor
 * fills the properties from the Key, PrevKey and Name attributes and from the Start, End and
 * Present child elements, and AddToXml writes the same shape back. SetPresent then combines the
 * stored day and month with a year supplied by the caller to produce a date string. In every pair
 * First holds the day and Second the month.
 */
using System;
using System.Xml;
using Utils;
using Wintellect.PowerCollections;

namespace ReportData
{
    /// <summary>
    /// расчетный интервал
    /// </summary>
    public class Interval
    {
        #region Properties

        // ключ
        public Int32 Key { get; set; }
        // ключ предыдущего
        public Int32 PrevKey { get; set; }
        // начало
        public Pair<Int32, Int32> Start { get; set; }
        // окончание
        public Pair<Int32, Int32> End { get; set; }
        // смещение относительно окончания
        public Int32 Delta { get; set; }
        // текущее значение
        public Pair<Int32, Int32> Present { get; set; }
        // наименование
        public String Name { get; set; }

        #endregion Properties

        /// <summary>
        /// Leaves every property at its default so callers can fill them in code.
        /// </summary>
        public Interval() { }

        /// <summary>
        /// конструктор-конвертер из XmlNode
        /// </summary>
        /// <param name="_node">Interval Xml-элемент</param>
        public Interval(XmlNode _node)
        {
            if (_node.Attributes != null)
            {
                if (_node.Attributes["Key"] != null)
                    Key = _node.Attributes["Key"].Value.ToInt();
                if (_node.Attributes["PrevKey"] != null)
                    PrevKey = _node.Attributes["PrevKey"].Value.ToInt();
                if (_node.Attributes["Name"] != null)
                    Name = _node.Attributes["Name"].Value;
            }

            // Start and End are read the same way; a missing Day or Month attribute leaves that
            // half of the new pair at zero.
            XmlNode tempNode = _node.SelectSingleNode("Start");
            if (tempNode != null && tempNode.Attributes != null)
            {
                Pair<Int32, Int32> tempPair = new Pair<Int32, Int32>();
                if (tempNode.Attributes["Month"] != null)
                    tempPair.Second = tempNode.Attributes["Month"].Value.ToInt();
                if (tempNode.Attributes["Day"] != null)
                    tempPair.First = tempNode.Attributes["Day"].Value.ToInt();
                Start = tempPair;
            }

            tempNode = _node.SelectSingleNode("End");
            if (tempNode != null && tempNode.Attributes != null)
            {
                Pair<Int32, Int32> tempPair = new Pair<Int32, Int32>();
                if (tempNode.Attributes["Month"] != null)
                    tempPair.Second = tempNode.Attributes["Month"].Value.ToInt();
                if (tempNode.Attributes["Day"] != null)
                    tempPair.First = tempNode.Attributes["Day"].Value.ToInt();
                End = tempPair;
            }
            

           
            tempNode = _node.SelectSingleNode("Present");
            if (tempNode != null && tempNode.Attributes != null)
            {
                // A Delta attribute takes precedence: when it exists, Month and Day on Present are
                // not read and Present stays unset, so SetPresent derives the present point from
                // End instead.
                if (tempNode.Attributes["Delta"] != null)
                    Delta = tempNode.Attributes["Delta"].Value.ToInt();
                else
                {
                  Pair<Int32, Int32> tempPair = new Pair<Int32, Int32>();
                  if (tempNode.Attributes["Month"] != null)
                      tempPair.Second = tempNode.Attributes["Month"].Value.ToInt();
                  if (tempNode.Attributes["Day"] != null)
                      tempPair.First = tempNode.Attributes["Day"].Value.ToInt();
                  Present = tempPair;
                }
            }
        }

        /// <summary>
        /// установка текущего значения
        /// </summary>
        /// <param name="_year">год расчета</param>
        /// <returns>дата текущего значения</returns>
        public String SetPresent(String _year)
        {
            try
            {
                // An empty or null year gives an empty string rather than the error message.
                if (String.IsNullOrEmpty(_year)) return "";
                // A non-zero Delta means the present point is End shifted by Delta days; for
                // example End Day 31, Month 12 with Delta 1 rolls over to January 1 of the
                // following year, and Delta -5 with End Day 10, Month 3 gives day 5 of month 3.
                if (Delta != 0)
                {
                    DateTime temp = new DateTime(Convert.ToInt32(_year), End.Second, End.First).AddDays(Delta);
                    // The text follows the current culture's short date pattern.
                    return temp.ToShortDateString();
                }
                return new DateTime(Convert.ToInt32(_year), Present.Second, Present.First).ToShortDateString();
            }
            catch
            {
                // A non-numeric year, or a day and month that do not form a valid date in that
                // year, such as day 29 of month 2 in a non-leap year or a zero left by a missing
                // attribute, makes the conversion or the DateTime constructor throw, and the
                // failure returns this fixed message instead of a date.
                return "Укажите корректный год";
            }
        }
        /// <summary>
        /// создание Xml-элемента
        /// </summary>
        /// <param name="_doc">документ</param>
        /// <param name="_node">родительский элемент</param>
        public void AddToXml(XmlDocument _doc,XmlNode _node)
        {           
            /// Интервал Xml-элемент
            // ключ
            if (Key>0)
                BaseReportObj.AddAttributes(_doc, _node, "Key", Key.ToString());
            // ключ предыдущего
            if(PrevKey>0) 
                BaseReportObj.AddAttributes(_doc, _node, "PrevKey", PrevKey.ToString());
            // наименование
            if (Name!=null)
                BaseReportObj.AddAttributes(_doc, _node, "Name", Name);
            // начало
            XmlNode tempXmlNode = BaseReportObj.AddElement(_doc, _node, "Start");
            // Start and End are written unconditionally, whereas Key and PrevKey above are written
            // only when positive and Name only when not null.
            BaseReportObj.AddAttributes(_doc, tempXmlNode, "Month", Start.Second.ToString());
            BaseReportObj.AddAttributes(_doc, tempXmlNode, "Day", Start.First.ToString());
            // окончание
            XmlNode tempXmlNodeEnd = BaseReportObj.AddElement(_doc, _node, "End");
            BaseReportObj.AddAttributes(_doc, tempXmlNodeEnd, "Month", End.Second.ToString());
            BaseReportObj.AddAttributes(_doc, tempXmlNodeEnd, "Day", End.First.ToString());
            // текущее значение
            if (Delta != 0)
            {
               // Mirrors the constructor: with a non-zero Delta only Delta is written, so a
               // Present pair set alongside it is not saved.
               XmlNode temp = BaseReportObj.AddElement(_doc, _node, "Present");
               BaseReportObj.AddAttributes(_doc, temp, "Delta", Delta.ToString());
            }
            else
            {
                // With Delta zero the Present pair is saved as Month and Day, which the
                // constructor reads back into Present.
                XmlNode temp = BaseReportObj.AddElement(_doc, _node, "Present");
                BaseReportObj.AddAttributes(_doc, temp, "Month", Present.Second.ToString());
                BaseReportObj.AddAttributes(_doc, temp, "Day", Present.First.ToString());
            }
        }
    }
}
