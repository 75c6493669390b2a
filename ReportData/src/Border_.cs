/*
 * Maps one Excel cell border between an XML element and the interop enums for edge, line style and
 * weight. The constructor reads the Position, LineStyle and Weight attributes through the private
 * text-to-enum helpers. AddToXml hands the same three attributes back to
 * BaseReportObj.AddAttributes in forms that this constructor accepts, so a border can be saved and
 * reloaded.
 */
using System;
using Microsoft.Office.Interop.Excel;
using System.Xml;

namespace ReportData
{
    /// <summary>
    /// Граница ячейки
    /// </summary>
    public class Border_
    {
        /// <summary>
        /// Положение
        /// </summary>
        public XlBordersIndex BordersIndex { get; set; }
        /// <summary>
        /// Стиль линии
        /// </summary>
        public XlLineStyle LineStyle { get; set; }
        /// <summary>
        /// Толщина границы
        /// </summary>
        public XlBorderWeight Weight { get; set; }

        /// <summary>
        /// конструктор-конвертер из XmlNode
        /// </summary>
        /// <param name="_node">Border Xml-элемент</param>
        public Border_(XmlNode _node)
        {
            // An absent attribute leaves the matching property at its enum default value, so the
            // XML need not carry all three.
            if (_node.Attributes != null)
            {
                if (_node.Attributes["Position"] != null)
                    BordersIndex = GetBordersIndex(_node.Attributes["Position"].Value);
                if (_node.Attributes["LineStyle"] != null)
                    LineStyle = GetLineStyle(_node.Attributes["LineStyle"].Value);
                // Enum.Parse accepts either a member name or a number, so the numeric text
                // AddToXml writes reads back to the same weight; any other text makes Enum.Parse
                // throw.
                if (!string.IsNullOrEmpty(_node.Attributes["Weight"]?.Value))
                    Weight = (XlBorderWeight) Enum.Parse(typeof (XlBorderWeight), _node.Attributes["Weight"].Value);
            }
        }
        /// <summary>
        /// Unrecognised text, including null, falls back to xlLineStyleNone, so a misspelt style
        /// yields no line rather than an error.
        /// </summary>
        private XlLineStyle GetLineStyle(String _value)
        {
            switch (_value)
            {
                case "Double":
                    return XlLineStyle.xlDouble;
                case "Continuous":
                    return XlLineStyle.xlContinuous;
                case "Dash":
                    return XlLineStyle.xlDash;
                case "DashDot":
                    return XlLineStyle.xlDashDot;
                case "DashDotDot":
                    return XlLineStyle.xlDashDotDot;
                case "Dot":
                    return XlLineStyle.xlDot;
                case "LineStyleNone":
                    return XlLineStyle.xlLineStyleNone;
                case "SlantDashDot":
                    return XlLineStyle.xlSlantDashDot;
                default:
                    return XlLineStyle.xlLineStyleNone;
            }
        }
        /// <summary>
        /// Only the four outer edges are recognised; any other text is treated as the top edge.
        /// </summary>
        private XlBordersIndex GetBordersIndex(String _value)
        {
            switch (_value)
            {
                case "Top":
                    return XlBordersIndex.xlEdgeTop;
                case "Bottom":
                    return XlBordersIndex.xlEdgeBottom;
                case "Left":
                    return XlBordersIndex.xlEdgeLeft;
                case "Right":
                    return XlBordersIndex.xlEdgeRight;
                default:
                    return XlBordersIndex.xlEdgeTop;
            }
        }
        /// <summary>
        /// Inverse of GetBordersIndex; any index other than the four outer edges is written as Top.
        /// </summary>
        private String SetBordersIndex(XlBordersIndex _value)
        {
            switch (_value)
            {
                case XlBordersIndex.xlEdgeTop:
                    return "Top";
                case XlBordersIndex.xlEdgeBottom:
                    return "Bottom";
                case XlBordersIndex.xlEdgeLeft:
                    return "Left";
                case XlBordersIndex.xlEdgeRight:
                    return "Right";
                default:
                    return "Top";
            }
        }
        /// <summary>
        /// создание Xml-элемента
        /// </summary>
        /// <param name="_doc">документ</param>
        /// <param name="_node">родительский элемент</param>
        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            BaseReportObj.AddAttributes(_doc, _node, "Position",SetBordersIndex(BordersIndex));
            // Stripping the prefix turns, for example, xlDashDot into DashDot, the exact text
            // GetLineStyle matches when the XML is read back.
            BaseReportObj.AddAttributes(_doc, _node, "LineStyle", LineStyle.ToString().Replace("xl",""));
            // The weight goes out as its integer value, which Enum.Parse in the constructor turns
            // back into the same member.
            BaseReportObj.AddAttributes(_doc, _node, "Weight", ((int)Weight).ToString());
        }
    }
}
