/*
 * Converts report paragraphs between an XML element tree and WPF objects used for display and
 * editing. ParagraphOrTable wraps either one Paragraph element or a Table whose Row/Col cells hold
 * paragraphs. Paragraph reads its text, read-only flag and formatting; FontAndParagraphFormat
 * turns that formatting into a Style of setters. For an editable paragraph, Paragraph also reads a
 * base64-encoded XAML FlowDocument through DocumentXamlReader, which rejects disallowed types and
 * members while loading. Each class's AddToXml writes the same element shape back, turning setters
 * back into attributes, and Paragraph's property setters raise PropertyChanged for bindings.
 */
namespace ReportData
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Xml;

    /// <summary>
    /// Holds one of Paragraph or Paragraphs, depending on the element name; an element with any
    /// other name leaves both null.
    /// </summary>
    public class ParagraphOrTable
    {
        public Paragraph Paragraph { get; set; }

        public List<Paragraph> Paragraphs { get; set; }

        /// <summary>
        /// Position in the document, as text; a single paragraph has the same Number.
        /// </summary>
        public string Number { get; private set; }

        public ParagraphOrTable(XmlNode _node, int _number)
        {
            Number = _number.ToString();
            if (_node.Name == "Paragraph")
            {
                this.Paragraph = new Paragraph(_node, _number.ToString());
            }
            else if (_node.Name == "Table")
            {
                Paragraphs = new List<Paragraph>();
                // The counter runs across all rows and columns, so table 3 with two cells of two
                // paragraphs each numbers them "3.0", "3.1", "3.2" and "3.3".
                int number = 0;
                // Every child node counts as a row, whatever its name, while cells and paragraphs
                // are picked by the names "Col" and "Paragraph".
                foreach (XmlNode row in _node.ChildNodes)
                {
                    foreach (XmlNode col in row.SelectNodes("Col"))
                    {
                        foreach (XmlNode par in col.SelectNodes("Paragraph"))
                        {
                            Paragraphs.Add(new Paragraph(par, string.Format("{0}.{1}", _number, number)));
                            number++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A single paragraph is written straight under _node; otherwise each paragraph in turn
        /// becomes a Row holding one Col, so a table read with several paragraphs per row is
        /// written with one per row.
        /// </summary>
        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            if (this.Paragraph != null)
                this.Paragraph.AddToXml(_doc, _node);
            else
            {
                XmlNode node = BaseReportObj.AddElement(_doc, _node, "Table");
                foreach (Paragraph par in this.Paragraphs)
                {
                    XmlNode row = BaseReportObj.AddElement(_doc, node, "Row");
                    XmlNode col = BaseReportObj.AddElement(_doc, row, "Col");
                    par.AddToXml(_doc, col);
                }
            }
        }
    }

    /// <summary>
    /// Paragraph state bound to the UI: text, an optional editable FlowDocument, the read-only flag
    /// and a border brush, each raising PropertyChanged when it changes.
    /// </summary>
    public class Paragraph : INotifyPropertyChanged
    {
        private string text;

        private FlowDocument document;

        private bool isReadonly;

        private Brush colorBorder;


        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                if (this.text != value)
                {
                    this.text = value;
                    this.OnPropertyChanged("Text");
                }
            }
        }

        public FlowDocument Document
        {
            get
            {
                return this.document;
            }

            set
            {
                // While no document is stored, any assignment, including null, raises the change
                // event.
                if (this.document == null || !this.document.Equals(value))
                {
                    this.document = value;
                    this.OnPropertyChanged("Document");
                }
            }
        }

        public bool IsReadonly
        {
            get
            {
                return this.isReadonly;
            }

            set
            {
                if (this.isReadonly != value)
                {
                    this.isReadonly = value;
                    this.OnPropertyChanged("IsReadonly");
                }
            }
        }

        public FontAndParagraphFormat FontAndParagraphFormat { get; set; }

        public string Number { get; set; }

        public Brush ColorBorder
        {
            get
            {
                return this.colorBorder;
            }

            set
            {
                // object.Equals also handles a null on either side without throwing.
                if (!object.Equals(this.colorBorder, value))
                {
                    this.colorBorder = value;
                    this.OnPropertyChanged("ColorBorder");
                }
            }
        }

        /// <summary>
        /// The read-only flag defaults to true when the attribute is absent, but stays false when
        /// the node has no attribute collection at all; Convert.ToBoolean accepts "True"/"False" in
        /// any case and throws on other text.
        /// </summary>
        public Paragraph(XmlNode _node, string _number)
        {
            this.Number = _number;
            XmlNode fontNode = null;
            if (_node.Attributes != null)
            {
                if (_node.Attributes["IsReadonly"] != null)
                    this.IsReadonly = Convert.ToBoolean(_node.Attributes["IsReadonly"].Value);
                else
                    this.IsReadonly = true;
            }
            XmlNode range = _node.SelectSingleNode("Range");
            if (range != null)
            {
                XmlNode nodeText = range.SelectSingleNode("Text");
                // An empty Text element gives an empty string, while a missing Range leaves Text
                // null.
                this.Text = nodeText != null && nodeText.FirstChild != null ? nodeText.FirstChild.Value : "";
                fontNode = range.SelectSingleNode("Font");
            }
            XmlNode paragraphFormatNode = _node.SelectSingleNode("ParagraphFormat");
            if (fontNode != null || paragraphFormatNode != null)
                this.FontAndParagraphFormat = new FontAndParagraphFormat(fontNode, paragraphFormatNode);
            // Sets the field rather than the property, so construction raises no ColorBorder
            // event; black marks a read-only paragraph and red an editable one.
            this.colorBorder = this.IsReadonly ? new SolidColorBrush(Colors.Black) : new SolidColorBrush(Colors.Red);
            // Only editable paragraphs get a Document, so read-only ones keep it null and AddToXml
            // writes no Document element for them.
            if (!this.IsReadonly)
            {
                XmlNode doc = _node.SelectSingleNode("Document");
                if (doc != null && doc.FirstChild != null)
                {
                    // The element text is base64 of XAML markup; malformed base64 throws before
                    // any parsing.
                    MemoryStream mem = new MemoryStream(Convert.FromBase64String(doc.FirstChild.Value));
                    this.Document = (FlowDocument)XamlReader.Load(new DocumentXamlReader(mem));
                }
                else
                    this.Document = new FlowDocument();
            }
        }

        /// <summary>
        /// Writes the element shape that the constructor reads, so a paragraph survives a
        /// write-then-read round trip for the attributes covered below.
        /// </summary>
        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            XmlNode paragraphNode = BaseReportObj.AddElement(_doc, _node, "Paragraph");
            // bool.ToString yields "True" or "False", which Convert.ToBoolean reads back in the
            // constructor.
            BaseReportObj.AddAttributes(_doc, paragraphNode, "IsReadonly", this.IsReadonly.ToString());
            XmlNode rangeNode = BaseReportObj.AddElement(_doc, paragraphNode, "Range");
            XmlNode textNode = BaseReportObj.AddElement(_doc, rangeNode, "Text");
            BaseReportObj.AddText(_doc, textNode, this.Text);
            if (this.FontAndParagraphFormat != null && this.FontAndParagraphFormat.Style != null)
            {
                XmlNode fontNode = BaseReportObj.AddElement(_doc, rangeNode, "Font");
                // WPF font sizes are in 1/96-inch units, so multiplying by 72/96 gives points: 16
                // becomes 12, and the constructor's "12pt" converts back to 16.
                Setter fontSizeSetter = this.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(o => o.Property == TextBlock.FontSizeProperty);
                if (fontSizeSetter != null)
                    BaseReportObj.AddAttributes(_doc, fontNode, "Size", (Convert.ToDouble(fontSizeSetter.Value) * 72 / 96).ToString());
                Setter fontWeightSetter = this.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(o => o.Property == TextBlock.FontWeightProperty);
                // The constructor treats any value other than "0" as bold, so "-1" reads back as
                // bold.
                BaseReportObj.AddAttributes(_doc, fontNode, "Bold", fontWeightSetter != null && (FontWeight)fontWeightSetter.Value == FontWeights.Bold ? "-1" : "0");
                Setter textDecorationSetter = this.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(o => o.Property == TextBlock.TextDecorationsProperty);
                // "wdUnderlineNone" is the one value the constructor reads as no underline;
                // anything else, including "9999999", reads back as underlined.
                BaseReportObj.AddAttributes(_doc, fontNode, "Underline", (textDecorationSetter != null && textDecorationSetter.Value.Equals(TextDecorations.Underline)) ? "9999999" : "wdUnderlineNone");
                Setter fontStyleSetter = this.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(o => o.Property == TextBlock.FontStyleProperty);
                // As with bold, any value other than "0" reads back as italic.
                BaseReportObj.AddAttributes(_doc, fontNode, "Italic", fontStyleSetter != null && (FontStyle)fontStyleSetter.Value == FontStyles.Italic ? "9999999" : "0");
                Setter fontFamilySetter = this.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(o => o.Property == TextBlock.FontFamilyProperty);
                if (fontFamilySetter != null)
                    BaseReportObj.AddAttributes(_doc, fontNode, "FontName", fontFamilySetter.Value.ToString());
                Setter textAlignmentSetter = this.FontAndParagraphFormat.Style.Setters.Cast<Setter>().FirstOrDefault(o => o.Property == TextBlock.TextAlignmentProperty);
                // A ParagraphFormat element is only written when an alignment setter exists.
                if (textAlignmentSetter != null)
                {
                    XmlNode paragraphFormatNode = BaseReportObj.AddElement(_doc, paragraphNode, "ParagraphFormat");
                    BaseReportObj.AddAttributes(_doc, paragraphFormatNode, "Alignment", Style_.SetHorizontalAlignment((TextAlignment)textAlignmentSetter.Value, true));
                }
            }
            if (this.Document != null)
            {
                // XamlWriter output is base64-encoded here, matching the decoding in the
                // constructor.
                XmlNode docNode = BaseReportObj.AddElement(_doc, paragraphNode, "Document");
                using (MemoryStream mem = new MemoryStream())
                {
                    XamlWriter.Save(this.Document, mem);
                    BaseReportObj.AddText(_doc, docNode, Convert.ToBase64String(mem.ToArray()));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected internal void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Turns the Font and ParagraphFormat attributes into Style setters; either node may be null,
    /// and a missing attribute adds no setter.
    /// </summary>
    public class FontAndParagraphFormat
    {
        public Style Style { get; set; }

        public FontAndParagraphFormat(XmlNode _node, XmlNode _node1)
        {
            this.Style = new Style();
            if (_node != null && _node.Attributes != null)
            {
                System.Windows.FontSizeConverter converter = new FontSizeConverter();
                if (_node.Attributes["Size"] != null)
                    this.Style.Setters.Add(new Setter(TextBlock.FontSizeProperty, converter.ConvertFrom(string.Format("{0}pt", _node.Attributes["Size"].Value))));
                // Bold, Underline and Italic are switched on by any value other than their "off"
                // value, and then only as bold, single underline and italic.
                if (_node.Attributes["Bold"] != null && _node.Attributes["Bold"].Value != "0")
                    this.Style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                if (_node.Attributes["Underline"] != null && _node.Attributes["Underline"].Value != "wdUnderlineNone")
                    this.Style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Underline));
                if (_node.Attributes["Italic"] != null && _node.Attributes["Italic"].Value != "0")
                    this.Style.Setters.Add(new Setter(TextBlock.FontStyleProperty, FontStyles.Italic));
                FontFamilyConverter converter1 = new FontFamilyConverter();
                if (_node.Attributes["FontName"] != null)
                    this.Style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, converter1.ConvertFromString(_node.Attributes["FontName"].Value)));
            }
            // Alignment is stored as a TextAlignment setter; the mapping from attribute text lives
            // in Style_.GetHorizontalAlignment.
            if (_node1 != null && _node1.Attributes != null)
            {
                if (_node1.Attributes["Alignment"] != null)
                    this.Style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, Style_.GetHorizontalAlignment(_node1.Attributes["Alignment"].Value)));
            }
        }
    }

    /// <summary>
    /// Reads the markup of an editable paragraph's document and refuses every object that such a
    /// document does not hold: flow content, its formatting (styles, setters, brushes, fonts,
    /// decorations) and plain values. Markup in a received file thus cannot create other types or
    /// call their code.
    /// </summary>
    internal class DocumentXamlReader : System.Xaml.XamlXmlReader
    {
        /// <summary>
        /// Compared by exact string equality, so types in nested namespaces such as
        /// System.Windows.Media.Imaging are not matched.
        /// </summary>
        private static readonly string[] allowedNamespaces = { "System.Windows", "System.Windows.Documents", "System.Windows.Media" };

        /// <summary>
        /// Uses the WPF schema context so that markup type names resolve to the same WPF types that
        /// XamlReader.Load builds.
        /// </summary>
        public DocumentXamlReader(Stream _stream)
            : base(_stream, System.Windows.Markup.XamlReader.GetWpfSchemaContext())
        {
        }

        /// <summary>
        /// Checks each node as XamlReader.Load pulls it, so a rejected type or member throws before
        /// any object for it is created and the load is abandoned.
        /// </summary>
        public override bool Read()
        {
            bool result = base.Read();
            if (result && NodeType == System.Xaml.XamlNodeType.StartObject && !isAllowed(Type.UnderlyingType))
                throw new XamlParseException(string.Format("\"{0}\" is not allowed in a document", Type.Name));
            // A factory method could call any static method, and a dictionary's Source loads other markup unchecked.
            if (result && NodeType == System.Xaml.XamlNodeType.StartMember && (Member == System.Xaml.XamlLanguage.FactoryMethod
                || Member.Name == "Source" && Member.DeclaringType != null && Member.DeclaringType.UnderlyingType == typeof(ResourceDictionary)))
                throw new XamlParseException(string.Format("\"{0}\" is not allowed in a document", Member.Name));
            return result;
        }

        /// <summary>
        /// The order of the checks matters: x:Type and x:Null are let through before every other
        /// markup extension is refused, and an unresolved type (null) is refused.
        /// </summary>
        private static bool isAllowed(Type _type)
        {
            if (_type == null) return false;
            if (_type == typeof(TypeExtension) || _type == typeof(NullExtension)) return true;
            if (typeof(MarkupExtension).IsAssignableFrom(_type)) return false;
            // From the core library only value types and string are allowed.
            if (_type.Assembly == typeof(object).Assembly) return _type.IsValueType || _type == typeof(string);
            // Other types must sit directly in one of the listed namespaces and come from
            // PresentationFramework, PresentationCore or WindowsBase, the assemblies holding
            // FlowDocument, Brush and DependencyObject.
            return allowedNamespaces.Contains(_type.Namespace)
                && (_type.Assembly == typeof(FlowDocument).Assembly || _type.Assembly == typeof(Brush).Assembly || _type.Assembly == typeof(DependencyObject).Assembly);
        }
    }
}
