/*
 * Converts a cell style description in XML into a WPF Style made of TextBlock setters, plus a
 * background brush and a list of Excel borders, and writes that model back to XML. The constructor
 * reads the Alignment, Font, Background and Borders child elements and turns each recognised
 * attribute into one setter. AddToXml walks the setters, matches the same TextBlock properties and
 * emits Alignment and Font attributes for them, then writes the background and hands each border
 * to Border_.AddToXml. The static Get and Set helpers are matched text-to-enum and enum-to-text
 * pairs, so the values AddToXml writes are the ones the constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace ReportData
{
    /// <summary>
    ///Стиль 
    /// </summary>
    public class Style_
    {
        #region Properties
        
        /// <summary>
        ///Идентификатор
        /// </summary>
        public String ID { get; set; } 
        // Стиль WPF
        public Style Style { get; set; } 
        // Фон ячейки
        public Brush Background { get; set; } 
        // Границы ячейки
        public List<Border_> Borders { get; set; } 

        #endregion Properties

        /// <summary>
        /// конструктор-конвертер из XmlNode
        /// </summary>
        /// <param name="_node">Style Xml-элемент</param>
        public Style_(XmlNode _node)
        {
            // Style is created before any attribute is read, so it is not null after construction
            // and AddToXml can read its Setters even when the XML has no formatting.
            Style = new Style();
            if (_node.Attributes != null)
            {
                if (_node.Attributes["ID"] != null)
                    ID = _node.Attributes["ID"].Value;
            }
            XmlNode alignNode = _node.SelectSingleNode("Alignment");
            if (alignNode != null && alignNode.Attributes != null)
            {
                // Each recognised attribute adds one setter; an absent attribute adds none,
                // leaving the TextBlock default in force.
                if (alignNode.Attributes["Horizontal"] != null)
                    Style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty,
                                                  GetHorizontalAlignment(alignNode.Attributes["Horizontal"].Value)));
                // Vertical alignment goes through TextBlock.VerticalAlignmentProperty, the same
                // property AddToXml compares against when writing it back.
                if (alignNode.Attributes["Vertical"] != null)
                    Style.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty,
                                                  GetVerticalAlignment(alignNode.Attributes["Vertical"].Value)));
                // A WrapText value other than 1 still adds a setter, with NoWrap.
                if (alignNode.Attributes["WrapText"] != null)
                    Style.Setters.Add(new Setter(TextBlock.TextWrappingProperty,
                                                  GetTextWrapping(alignNode.Attributes["WrapText"].Value)));
            }
            XmlNode fontNode = _node.SelectSingleNode("Font");
            if (fontNode != null && fontNode.Attributes != null)
            {
                // ColorConverter accepts the text forms WPF understands, such as #RRGGBB,
                // #AARRGGBB or a known colour name, and its object result is cast to Color for the
                // brush.
                if (fontNode.Attributes["Color"] != null)
                    Style.Setters.Add(new Setter(TextBlock.ForegroundProperty,
                                                  new SolidColorBrush(
                                                      (Color)
                                                      ColorConverter.ConvertFromString(
                                                          fontNode.Attributes["Color"].Value))));
                if (fontNode.Attributes["FontName"] != null)
                {
                    // FontFamilyConverter turns the name text into a FontFamily object for the
                    // setter.
                    FontFamilyConverter converter=new FontFamilyConverter();
                    Style.Setters.Add(new Setter(TextBlock.FontFamilyProperty,
                                                  converter.ConvertFromString(fontNode.Attributes["FontName"].Value)));
                }
                // Convert.ToBoolean accepts true or false in any letter case and throws on other
                // text; a false value adds no setter, the same as an absent attribute.
                if (fontNode.Attributes["IsBold"] != null && Convert.ToBoolean(fontNode.Attributes["IsBold"].Value))
                    Style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                // The size is parsed with the current culture, so the decimal separator in the XML
                // has to match it.
                if (fontNode.Attributes["Size"] != null)
                    Style.Setters.Add(new Setter(TextBlock.FontSizeProperty,
                                                  Convert.ToDouble(fontNode.Attributes["Size"].Value)));
                if (fontNode.Attributes["IsUnderline"] != null &&
                    Convert.ToBoolean(fontNode.Attributes["IsUnderline"].Value))
                    Style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Underline));

                if (fontNode.Attributes["IsItalic"] != null && Convert.ToBoolean(fontNode.Attributes["IsItalic"].Value))
                    Style.Setters.Add(new Setter(TextBlock.FontStyleProperty, FontStyles.Italic));
            }
            // Background is kept as a property rather than a setter; it stays null when the
            // element or its Color attribute is missing, and AddToXml then writes no Background
            // element.
            XmlNode backgroundNode = _node.SelectSingleNode("Background");
            if (backgroundNode != null && backgroundNode.Attributes != null)
            {
                if (backgroundNode.Attributes["Color"] != null)
                    Background =
                        new SolidColorBrush((Color) ColorConverter.ConvertFromString(backgroundNode.Attributes["Color"].Value));
            }
            XmlNode bordersNode = _node.SelectSingleNode("Borders");
            if (bordersNode != null && bordersNode.ChildNodes.Count > 0)
            {
                Borders = new List<Border_>();
                // Every non-null child node of Borders becomes one Border_, in document order; a
                // Borders element without children leaves Borders null.
                foreach (XmlNode xmlNode in bordersNode.ChildNodes.Cast<XmlNode>().Where(o => o != null))
                    Borders.Add(new Border_(xmlNode));
            }
        }
        /// <summary>
        /// получение кисти по имени цвета
        /// </summary>
        /// <param name="_value">значение</param>
        /// <returns>итоговая кисть</returns>
        public static Brush GetBrush(String _value)
        {
            // Looks the text up as a System.Drawing named colour and copies its alpha, red, green
            // and blue into a WPF colour.
            System.Drawing.Color temp = System.Drawing.Color.FromName(_value);
            return new SolidColorBrush(Color.FromArgb(temp.A, temp.R, temp.G, temp.B));
        }
        private static TextWrapping GetTextWrapping(String _value)
        {
           // Only the exact text 1 enables wrapping.
           return _value == "1" ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }
        public static string SetTextWrapping(TextWrapping _value)
        {
            // NoWrap maps to an empty string, which AddToXml treats as nothing to write.
            return _value == TextWrapping.Wrap ? "1" : "";
        }
        /// <summary>
        /// Text not among the four names, including null, falls back to Center;
        /// SetVerticalAlignment is the inverse, so the four values round-trip.
        /// </summary>
        private static VerticalAlignment GetVerticalAlignment(String _value)
        {
            switch (_value)
            {
                case "Center":
                    return VerticalAlignment.Center;
                case "Bottom":
                    return VerticalAlignment.Bottom;
                case "Stretch":
                    return VerticalAlignment.Stretch;
                case "Top":
                    return VerticalAlignment.Top;
                default:
                    return VerticalAlignment.Center;
            }
        }
        public static string SetVerticalAlignment(VerticalAlignment _value)
        {
            switch (_value)
            {
                case VerticalAlignment.Center:
                    return "Center";
                case VerticalAlignment.Bottom:
                    return "Bottom";
                case VerticalAlignment.Stretch:
                    return "Stretch";
                case VerticalAlignment.Top:
                    return "Top";
                default:
                    return "Center";
            }
        }
        /// <summary>
        /// Accepts both the plain names and the wdAlignParagraph names, so text written either way
        /// by SetHorizontalAlignment reads back to the same value; Justify is spelt Stretch in the
        /// plain form, and unknown text becomes Center.
        /// </summary>
        public static TextAlignment GetHorizontalAlignment(String _value)
        {
            switch (_value)
            {
                case "Center":
                case "wdAlignParagraphCenter":
                    return TextAlignment.Center;
                case "Left":
                case "wdAlignParagraphLeft":
                    return TextAlignment.Left;
                case "Right":
                case "wdAlignParagraphRight":
                    return TextAlignment.Right;
                case "Stretch":
                case "wdAlignParagraphJustify":
                    return TextAlignment.Justify;
                default:
                    return TextAlignment.Center;
            }
        }
        /// <summary>
        /// _word chooses the wdAlignParagraph names over the plain ones; AddToXml calls this with
        /// the default, so it writes the plain form.
        /// </summary>
        public static string SetHorizontalAlignment(TextAlignment _value,bool _word=false)
        {
            switch (_value)
            {
                case TextAlignment.Center:
                    return _word ? "wdAlignParagraphCenter" : "Center";
                case TextAlignment.Left:
                    return _word ? "wdAlignParagraphLeft" : "Left";                  
                case TextAlignment.Right:
                    return _word ? "wdAlignParagraphRight" : "Right";
                case TextAlignment.Justify:
                    return _word ? "wdAlignParagraphJustify" : "Stretch";
                default:
                    return _word ? "wdAlignParagraphCenter" : "Center";
            }
        }
        /// <summary>
        /// создание Xml-элемента
        /// </summary>
        /// <param name="_doc">документ</param>
        /// <param name="_node">родительский элемент</param>
        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            /// Style Xml-element
            //str StyleID
            //   Alignment
            //     Horizontal
            //     Vertical                      
            //     WrapText
            //   Font
            //     Color
            //     FontName                      
            //     IsBold
            //     Size
            //     IsUnderline
            //     IsItalic
            //   Background                      
            //        Color
            //   Borders
            //     Border
            //        Position
            //        LineStyle
            //        Weight
            BaseReportObj.AddAttributes(_doc, _node, "ID", ID);
            // Setters for properties not matched below are passed over and produce no output.
            if (Style.Setters.Count > 0)
            {
                // Alignment and Font elements are created lazily, only when an attribute is about
                // to go into them, so attributes from several setters share one element.
                XmlNode alignNode=null;
                XmlNode fontNode = null;
                foreach (Setter setter in Style.Setters)
                {
                    DependencyProperty depProperty = setter.Property;
                   
                    if(depProperty == TextBlock.TextAlignmentProperty)
                    {
                        if(alignNode == null)
                             alignNode = BaseReportObj.AddElement(_doc, _node, "Alignment");
                        // Setter values are cast to the types the constructor stored, which holds
                        // for setters it created.
                        BaseReportObj.AddAttributes(_doc, alignNode, "Horizontal",SetHorizontalAlignment((TextAlignment)setter.Value));
                    }
                    else
                        if (depProperty == TextBlock.VerticalAlignmentProperty)
                        {
                            if (alignNode == null)
                                alignNode = BaseReportObj.AddElement(_doc, _node, "Alignment");
                            BaseReportObj.AddAttributes(_doc, alignNode, "Vertical", SetVerticalAlignment((VerticalAlignment)setter.Value));
                        }
                    else
                            if (depProperty == TextBlock.TextWrappingProperty)
                            {
                                // NoWrap yields an empty string and is not written; reading back
                                // then adds no setter and TextBlock's default of no wrapping
                                // applies.
                                string tempValue = SetTextWrapping((TextWrapping) setter.Value);
                                if (!String.IsNullOrEmpty(tempValue))
                                {
                                    if (alignNode == null)
                                        alignNode = BaseReportObj.AddElement(_doc, _node, "Alignment");
                                    BaseReportObj.AddAttributes(_doc, alignNode, "WrapText", tempValue);
                                }
                            }
                        else
                            if (depProperty == TextBlock.ForegroundProperty)
                            {
                                if (fontNode == null)
                                    fontNode = BaseReportObj.AddElement(_doc, _node, "Font");
                                // Color.ToString gives #AARRGGBB; Substring(3) drops the # and the
                                // two alpha digits, so #FF102030 becomes #102030 and any
                                // transparency is not saved.
                                BaseReportObj.AddAttributes(_doc, fontNode, "Color",
                                                            String.Format("#{0}",
                                                                          ((SolidColorBrush) setter.Value).
                                                                              Color.ToString().Substring(3)));
                            }
                        else
                            if (depProperty == TextBlock.FontFamilyProperty)
                            {
                                if (fontNode == null)
                                    fontNode = BaseReportObj.AddElement(_doc, _node, "Font");
                                // The FontFamily's text form is written, which the
                                // FontFamilyConverter in the constructor accepts again.
                                BaseReportObj.AddAttributes(_doc, fontNode, "FontName",
                                                            setter.Value.ToString());
                            }
                        else
                            if (depProperty == TextBlock.FontWeightProperty)
                            {
                                // Only Bold is written; any other weight leaves out IsBold and
                                // reloads as the default weight.
                                if ((FontWeight) setter.Value == FontWeights.Bold)
                                {
                                    if (fontNode == null)
                                        fontNode = BaseReportObj.AddElement(_doc, _node, "Font");
                                    BaseReportObj.AddAttributes(_doc, fontNode, "IsBold",
                                                             "true");
                                }
                            }
                        else
                            if (depProperty == TextBlock.FontSizeProperty)
                            {
                                if (fontNode == null)
                                    fontNode = BaseReportObj.AddElement(_doc, _node, "Font");
                                BaseReportObj.AddAttributes(_doc, fontNode, "Size", setter.Value.ToString());
                            }
                        else
                            if (depProperty == TextBlock.TextDecorationsProperty)
                            {
                                // Only a decoration collection equal to TextDecorations.Underline
                                // is written; other decorations are dropped.
                                if (setter.Value.Equals(TextDecorations.Underline))
                                {
                                    if (fontNode == null)
                                        fontNode = BaseReportObj.AddElement(_doc, _node, "Font");
                                    BaseReportObj.AddAttributes(_doc, fontNode, "IsUnderline",
                                                             "true");
                                }
                            }
                        else
                            if (depProperty == TextBlock.FontStyleProperty)
                            {
                                // Only Italic is written; other font styles produce no attribute.
                                if ((FontStyle) setter.Value == FontStyles.Italic)
                                {
                                    if (fontNode == null)
                                        fontNode = BaseReportObj.AddElement(_doc, _node, "Font");
                                    BaseReportObj.AddAttributes(_doc, fontNode, "IsItalic",
                                                             "true");
                                }
                            }
                }
            }
            if (Background != null)
            {
                XmlNode tempNode = BaseReportObj.AddElement(_doc, _node, "Background");
                // Same colour formatting as the font colour, so the background's alpha is not
                // saved either; the cast requires Background to be a SolidColorBrush.
                BaseReportObj.AddAttributes(_doc, tempNode, "Color",
                                            String.Format("#{0}",
                                                          ((SolidColorBrush) Background).Color.ToString().Substring(3)));
            }
            if (Borders != null && Borders.Count > 0)
            {
                XmlNode bordersNode = BaseReportObj.AddElement(_doc, _node, "Borders");
                // Each border gets its own Border child under the single Borders element and fills
                // in its attributes itself.
                foreach (Border_ border in Borders)
                {
                    XmlNode xmlNode = BaseReportObj.AddElement(_doc, bordersNode, "Border");
                    border.AddToXml(_doc, xmlNode);
                }
            }
        }
    }
}
