/*
 * Holds one cell of a report grid: it is read from an XML node, shown through WPF data binding,
 * and written back to XML. Cell keeps layout, flags, formula, style and the text runs of its
 * value, and raises PropertyChanged when a bound setter gets a different value. Cell_Value is one
 * text run with optional font settings. ConditionalFormatting and Conditional hold a range and its
 * background-colour rules. IsResolve and IsRequest reach the report through owner, which must be a
 * Model whose own owner may be a ReportObj, and match the cell against exchange records for that
 * report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Xml;

namespace ReportData
{
    public class Cell : INotifyPropertyChanged
    {
        /// <summary>
        /// Parent of the cell; the cell code casts it to Model and then takes that Model's owner as
        /// the report, so it must be a Model for IsCanEmpty, IsResolve and IsRequest to work.
        /// </summary>
        public object owner;
        private Brush colorBorder;
        private object color;
        private bool isReadonly;
        private bool isSelect;
        private bool isSelects;
        private Brush background;
        private string tooltip;
        private bool excess;
        private bool increment;
        private bool isNotEdit;
        private string formula;
        private string value_;
        private string comment;
        /// <summary>
        /// Most bound setters raise PropertyChanged only when the value really changes, so repeated
        /// assignments do not refresh the view.
        /// </summary>
        public Brush ColorBorder { get { return colorBorder; } set { if (!Equals(colorBorder, value)) { colorBorder = value; OnPropertyChanged("ColorBorder"); } } }
        /// <summary>
        /// Colours are compared by their ToString text, so a new object with the same text as the
        /// current one is ignored and raises no event.
        /// </summary>
        public object Color { get { return color; } set { if ((color == null && value != null) || (value == null && color != null) || (color != null && value != null && color.ToString() != value.ToString())) { color = value; OnPropertyChanged("Color"); } } }
        public bool IsReadonly { get { return isReadonly; } set { if (isReadonly != value) { isReadonly = value; OnPropertyChanged("IsReadonly"); } } }
        public bool IsSelect { get { return isSelect; } set { if (isSelect != value) { isSelect = value; OnPropertyChanged("IsSelect"); } } }
        public bool IsSelects { get { return isSelects; } set { if (isSelects != value) { isSelects = value; OnPropertyChanged("IsSelects"); } }  }
        public Brush Background { get { return background; } set { if (!Equals(background, value)) { background = value; OnPropertyChanged("Background"); } } }
        public string Tooltip { get { return tooltip; } set { if (tooltip != value) { tooltip = value; OnPropertyChanged("Tooltip"); } } }
        public string IsExcess;
        public bool Excess { get { return excess; } set { if (excess != value) { excess = value; OnPropertyChanged("Excess"); } } }
        public string IsIncrement;
        public bool Increment { get { return increment; } set { if (increment != value) { increment = value; OnPropertyChanged("Increment"); } } }
        public Interval SourceInterval { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int RowSpan { get; set; }
        public int ColumnSpan { get; set; }
        public bool IsNotEdit { get { return isNotEdit; } set { if (isNotEdit != value) { isNotEdit = value; OnPropertyChanged("IsNotEdit"); } } }
        public bool IsHeader { get; set; }
        public string HeaderRef { get; set; }
        public string Formula { get { return formula; } set { if (formula != value) { formula = value; OnPropertyChanged("Formula"); } } }
        public string ConsolidateMethod { get; set; }
        public string ConsolidateMethodArg { get; set; }
        /// <summary>
        /// True only when the formula begins with the exact prefix "=HYPERLINK(", e.g.
        /// "=HYPERLINK(a,b)"; such cells link to the previous period and get an orange border in
        /// the constructor.
        /// </summary>
        public bool IsPrevPeriod { get { return !string.IsNullOrEmpty(Formula) && Formula.StartsWith("=HYPERLINK("); } }
        /// <summary>
        /// Data cells are the editable ones plus previous-period links, even when those links are
        /// read-only.
        /// </summary>
        public bool IsData { get { return !IsReadonly || IsPrevPeriod; } }
        /// <summary>
        /// Column of a value cell (one to be filled in); 0 for a read-only cell.
        /// </summary>
        public int RealColumn { get { return IsReadonly ? 0 : Column; } }
        /// <summary>
        /// A read-only cell computed by a formula other than a previous-period link: a result that
        /// is added up in consolidation like the values.
        /// </summary>
        public bool IsResultValue { get { return IsReadonly && !string.IsNullOrEmpty(Formula) && !IsPrevPeriod; } }
        /// <summary>
        /// True only when the owning report exists, allows empty previous-period values, and this
        /// cell is a previous-period link.
        /// </summary>
        public bool IsCanEmpty { get { var o = ((Model)owner).owner as ReportObj;  return o != null && o.IsCanEmptyValuePrevPeriod && IsPrevPeriod; } }
        public Style_ Style { get; set; }
        public string Type { get; set; }
        public List<Cell_Value> Values { get; set; }
        /// <summary>
        /// The setter keeps Values[0] in step with Value, creating an empty first run when the list
        /// is empty, so Values must already exist before Value is set.
        /// </summary>
        public string Value { get { return value_; } set { value_ = value; if (Values.Count == 0) Values.Add(new Cell_Value()); Values[0].Value = value_; OnPropertyChanged("Value"); } }
        /// <summary>
        /// Finds exchange records that match this cell and its report, picks the newest by
        /// CreationDate, and returns true only if that record carries a non-empty code equal to one
        /// freshly generated from its own fields.
        /// </summary>
        public bool IsResolve(Converter.Data.PwdResponses _pwdResponses)
        {
            bool resolve = false;
            var report = ((Model)owner).owner as ReportObj;
            var contains = new List<Converter.Data.PwdResponse>();
            if (report != null)
            {
                // Received and sent records are tested the same way: the report's sender must
                // equal the record's IdTo and its receiver the record's IdFrom, the year must
                // match as text, and the row, column and value text must match this cell.
                foreach (var o in _pwdResponses.Receive)
                    if (report.Models_GUID_Template.Equals(o.IdTemplate)
                        && report.SendingData_Sender_Id.Equals(o.IdTo)
                        && report.SendingData_Receiver_Id.Equals(o.IdFrom)
                        && report.Properties_Year == o.Year.ToString()
                        && o.Cell.Row == Row && o.Cell.Col == Column && (o.Cell.Value != null && o.Cell.Value.ToString() == Value))
                    {
                        var i1 = report.Interval;
                        var i2 = o.Interval;
                        // Intervals match when both keys match as text, the names are equal, and
                        // the report's (First, Second) pairs equal the record's (Day, Month) for
                        // start and end.
                        if (i1.Key.ToString() == i2.Key && i1.PrevKey.ToString() == i2.PrevKey
                            && i1.Name == i2.Name
                            && i1.Start.First == i2.Start.Day && i1.Start.Second == i2.Start.Month
                            && i1.End.First == i2.End.Day && i1.End.Second == i2.End.Month)
                            contains.Add(o);
                    }
                foreach (var o in _pwdResponses.Send)
                    if (report.Models_GUID_Template.Equals(o.IdTemplate)
                        && report.SendingData_Sender_Id.Equals(o.IdTo)
                        && report.SendingData_Receiver_Id.Equals(o.IdFrom)
                        && report.Properties_Year == o.Year.ToString()
                        && o.Cell.Row == Row && o.Cell.Col == Column && (o.Cell.Value != null && o.Cell.Value.ToString() == Value))
                    {
                        var i1 = report.Interval;
                        var i2 = o.Interval;
                        if (i1.Key.ToString() == i2.Key && i1.PrevKey.ToString() == i2.PrevKey
                            && i1.Name == i2.Name
                            && i1.Start.First == i2.Start.Day && i1.Start.Second == i2.Start.Month
                            && i1.End.First == i2.End.Day && i1.End.Second == i2.End.Month)
                            contains.Add(o);
                    }
                if (contains.Count > 0)
                {
                    // Only the newest matching record is checked, so an older record with a valid
                    // code does not count if the newest one fails.
                    var _response = contains.OrderByDescending(o => o.CreationDate).First();
                    var kod = Converter.Utils.GenerateResponseKod(_response.Cell, _response.IdTemplate, _response.CodeTo, _response.CodeFrom, _response.Transport, _response.Year, _response.Interval, false);
                    // A record with an empty code never resolves, even when a generated code would
                    // also be empty.
                    if (!string.IsNullOrEmpty(_response.Kod) && kod == _response.Kod)
                        resolve = true;
                }
            }
            return resolve;
        }
        /// <summary>
        /// Returns true as soon as one sent request matches this cell, its report and the report's
        /// interval; unlike IsResolve it reads only Send and checks no code.
        /// </summary>
        public bool IsRequest(Converter.Data.PwdRequests _pwdRequests)
        {
            bool resolve = false;
            var report = ((Model)owner).owner as ReportObj;
            if (report != null)
            {
                // Here the report's sender matches the request's IdFrom and its receiver matches
                // IdTo, the opposite of the response check in IsResolve.
                foreach (var o in _pwdRequests.Send.Where(o =>
                    report.Models_GUID_Template.Equals(o.IdTemplate)
                    && report.SendingData_Sender_Id.Equals(o.IdFrom)
                    && report.SendingData_Receiver_Id.Equals(o.IdTo)
                    && report.Properties_Year == o.Year.ToString() && o.Cell.Row == Row && o.Cell.Col == Column && o.Cell.Value != null && o.Cell.Value.ToString() == Value))
                {
                    var i1 = report.Interval;
                    var i2 = o.Interval;
                    if (i1.Key.ToString() == i2.Key && i1.PrevKey.ToString() == i2.PrevKey
                        && i1.Name == i2.Name
                        && i1.Start.First == i2.Start.Day && i1.Start.Second == i2.Start.Month
                        && i1.End.First == i2.End.Day && i1.End.Second == i2.End.Month)
                    {
                        resolve = true;
                        break;
                    }
                }
            }
            return resolve;
        }
        public bool IsNotValue { get; set; }
        public bool IsErrorChild { get; set; }
        public bool IsError { get; set; }
        /// <summary>
        /// Comment is the plain attribute text; rich notes read from a Comment element are kept
        /// apart in Notes.
        /// </summary>
        public string Comment { get { return comment; } set { if (comment != value) { comment = value; OnPropertyChanged("Comment"); } } }
        public List<Cell_Value> Notes { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Builds the cell from its XML element: attributes first, then the Data runs, Comment
        /// notes and SourceInterval, and last the border colour, which depends on Formula and
        /// IsReadonly.
        /// </summary>
        public Cell(object _owner, XmlNode _node, List<Style_> _styles)
        {
            owner = _owner;
            // A new cell starts as not editable; nothing in the XML changes this here.
            IsNotEdit = true;
            // Values must exist before any code path assigns Value, because the Value setter
            // writes into this list.
            Values = new List<Cell_Value>();
            if (_node.Attributes != null)
            {
                if (_node.Attributes["Row"] != null) Row = Utils.Extensions.ToInt(_node.Attributes["Row"].Value);
                if (_node.Attributes["Column"] != null) Column = Utils.Extensions.ToInt(_node.Attributes["Column"].Value);

                // Spans default to 1 when the attribute is absent, so a cell covers at least
                // itself.
                RowSpan = 1;
                if (_node.Attributes["RowSpan"] != null) RowSpan = Utils.Extensions.ToInt(_node.Attributes["RowSpan"].Value);
                ColumnSpan = 1;
                if (_node.Attributes["ColumnSpan"] != null) ColumnSpan = Utils.Extensions.ToInt(_node.Attributes["ColumnSpan"].Value);

                if (_node.Attributes["IsReadonly"] != null) IsReadonly = Convert.ToBoolean(_node.Attributes["IsReadonly"].Value);
                if (_node.Attributes["IsHeader"] != null) IsHeader = Convert.ToBoolean(_node.Attributes["IsHeader"].Value);
                if (_node.Attributes["IsErrorChild"] != null) IsErrorChild = Convert.ToBoolean(_node.Attributes["IsErrorChild"].Value);
                if (_node.Attributes["HeaderRef"] != null) HeaderRef = _node.Attributes["HeaderRef"].Value;
                if (_node.Attributes["Formula"] != null) Formula = _node.Attributes["Formula"].Value;
                if (_node.Attributes["ConsolidateMethod"] != null) ConsolidateMethod = _node.Attributes["ConsolidateMethod"].Value;
                if (_node.Attributes["ConsolidateMethodArg"] != null) ConsolidateMethodArg = _node.Attributes["ConsolidateMethodArg"].Value;
                if (_node.Attributes["IsExcess"] != null) Excess = Convert.ToBoolean(_node.Attributes["IsExcess"].Value);
                if (_node.Attributes["IsIncrement"] != null) Increment = Convert.ToBoolean(_node.Attributes["IsIncrement"].Value);

                // A comma is turned into a dot before parsing with the invariant culture, e.g.
                // "12,5" gives 12.5, so sizes written under a comma-decimal culture read back
                // correctly.
                if (_node.Attributes["Width"] != null) Width = double.Parse(_node.Attributes["Width"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                if (_node.Attributes["Height"] != null) Height = double.Parse(_node.Attributes["Height"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                if (_node.Attributes["StyleID"] != null)
                {
                    var style_id = _node.Attributes["StyleID"].Value;
                    // Takes the first style with this ID, or null if none matches.
                    Style = _styles.FirstOrDefault(o => o.ID == style_id);
                    // The background is cloned so that later changes to this cell's brush do not
                    // alter the brush shared through the style.
                    if (Style != null && Style.Background != null) Background = Style.Background.Clone();
                }
                if (_node.Attributes["Comment"] != null) Comment = _node.Attributes["Comment"].Value;
            }
            var node = _node.SelectSingleNode("Data");
            if (node != null)
            {
                if (node.Attributes != null)
                {
                    if (node.Attributes["Type"] != null) Type = node.Attributes["Type"].Value;
                }
                if (node.ChildNodes.Count > 0)
                {
                    // Each child of Data becomes one run, whether it is a bare text node or a
                    // formatted element.
                    foreach (XmlNode _v in node.ChildNodes) Values.Add(new Cell_Value(_v));
                    // Reassigning Value from the first run raises PropertyChanged and leaves
                    // Values[0] holding the same text.
                    Value = Values[0].Value;
                }
            }
            node = _node.SelectSingleNode("Comment");
            if (node != null && node.ChildNodes.Count > 0)
            {
                // Notes stays null when the Comment element is missing or empty, and AddToXml then
                // writes no Comment element.
                Notes = new List<Cell_Value>();
                foreach (XmlNode _v in node.ChildNodes) Notes.Add(new Cell_Value(_v));
            }
            
            node = _node.SelectSingleNode("SourceInterval");
            if (node != null)
            {
                node = node.SelectSingleNode("Interval");
                SourceInterval = new Interval(node);
            }
            // The field is set directly, with no event: orange for previous-period links, yellow
            // for other formulas, black for read-only cells with no formula, and red for editable
            // ones.
            if (!string.IsNullOrEmpty(Formula)) colorBorder = IsPrevPeriod ? new SolidColorBrush(Colors.Orange) : new SolidColorBrush(Colors.Yellow);
            else colorBorder = IsReadonly ? new SolidColorBrush(Colors.Black) : new SolidColorBrush(Colors.Red);
        }
        /// <summary>
        /// Writes the cell back in the form the constructor reads: position and spans every time,
        /// and flags only when true, since a missing flag reads back as false.
        /// </summary>
        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            BaseReportObj.AddAttributes(_doc, _node, "Row", Row.ToString());
            BaseReportObj.AddAttributes(_doc, _node, "Column", Column.ToString());
            BaseReportObj.AddAttributes(_doc, _node, "RowSpan", RowSpan.ToString());
            BaseReportObj.AddAttributes(_doc, _node, "ColumnSpan", ColumnSpan.ToString());
            
            if (IsReadonly) BaseReportObj.AddAttributes(_doc, _node, "IsReadonly", "true");
            if (IsHeader) BaseReportObj.AddAttributes(_doc, _node, "IsHeader", "true");
            if (IsErrorChild) BaseReportObj.AddAttributes(_doc, _node, "IsErrorChild", "true");
            if (HeaderRef != null) BaseReportObj.AddAttributes(_doc, _node, "HeaderRef", HeaderRef);
            if (!string.IsNullOrEmpty(Formula)) BaseReportObj.AddAttributes(_doc, _node, "Formula", Formula);
            if (!string.IsNullOrEmpty(ConsolidateMethod)) BaseReportObj.AddAttributes(_doc, _node, "ConsolidateMethod", ConsolidateMethod);
            if (!string.IsNullOrEmpty(ConsolidateMethodArg)) BaseReportObj.AddAttributes(_doc, _node, "ConsolidateMethodArg", ConsolidateMethodArg);
            if (Excess) BaseReportObj.AddAttributes(_doc, _node, "IsExcess", "true");
            if (Increment) BaseReportObj.AddAttributes(_doc, _node, "IsIncrement", "true");
            if (Style != null) BaseReportObj.AddAttributes(_doc, _node, "StyleID", Style.ID);
            if (Comment != null) BaseReportObj.AddAttributes(_doc, _node, "Comment", Comment);
            // Width and Height are written only when positive, so a zero size is left out and
            // reads back as 0.
            if (Width > 0) BaseReportObj.AddAttributes(_doc, _node, "Width", Width.ToString());
            if (Height > 0) BaseReportObj.AddAttributes(_doc, _node, "Height", Height.ToString());
            // The Data element is always written, even when Values is empty.
            var _child = BaseReportObj.AddElement(_doc, _node, "Data");
            if (Type != null) BaseReportObj.AddAttributes(_doc, _child, "Type", Type);
            foreach (var _v in Values) _v.AddToXml(_doc, _child);
            if (Notes != null)
            {
                var _child_notes = BaseReportObj.AddElement(_doc, _node, "Comment");
                foreach (var _n in Notes) _n.AddToXml(_doc, _child_notes);
            }
            if (SourceInterval != null)
            {
                var _sc = BaseReportObj.AddElement(_doc, _node, "SourceInterval");
                var _si = BaseReportObj.AddElement(_doc, _sc, "Interval");
                SourceInterval.AddToXml(_doc, _si);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Reads PropertyChanged once and calls it only when there are subscribers.
        /// </summary>
        internal protected void OnPropertyChanged(string propertyName)
        { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); } }
    }
    /// <summary>
    /// One run of cell text, with font settings that are null unless given in the XML.
    /// </summary>
    public class Cell_Value
    {
        public string Value { get; set; }
        public Brush Font_Color { get; set; }
        public bool? Font_IsBold { get; set; }
        public double? Font_Size { get; set; }
        public bool? Font_IsUnderline { get; set; }
        public bool? Font_IsItalic { get; set; }
        /// <summary>
        /// An empty run used when a cell gets a Value but has no runs yet.
        /// </summary>
        public Cell_Value()
        {
            Value = "";
        }
        /// <summary>
        /// A text node gives its own text; an element gives font settings from its attributes and
        /// text from its first child.
        /// </summary>
        public Cell_Value(XmlNode _node)
        {
            if (_node.Value != null) Value = _node.Value;
            else
            {
                if (_node.Attributes != null)
                {
                    if (_node.Attributes["Color"] != null) Font_Color = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_node.Attributes["Color"].Value));
                    if (_node.Attributes["IsBold"] != null) Font_IsBold = Convert.ToBoolean(_node.Attributes["IsBold"].Value);
                    // Size is read with the current culture, unlike the cell's Width and Height.
                    if (_node.Attributes["Size"] != null) Font_Size = Convert.ToDouble(_node.Attributes["Size"].Value);
                    if (_node.Attributes["IsUnderline"] != null) Font_IsUnderline = Convert.ToBoolean(_node.Attributes["IsUnderline"].Value);
                    if (_node.Attributes["IsItalic"] != null) Font_IsItalic = Convert.ToBoolean(_node.Attributes["IsItalic"].Value);
                }
                var _child = _node.FirstChild;
                if (_child != null) Value = _child.Value;
            }
            // Value is never left null, so callers and AddToXml can use it as text.
            if (Value == null) Value = "";
        }
        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            // A Font element is written only when at least one font setting is present; otherwise
            // the text goes straight under the parent.
            if (Font_Color != null || Font_IsBold != null || Font_Size != null || Font_IsUnderline != null || Font_IsItalic != null)
            {
                var node = BaseReportObj.AddElement(_doc, _node, "Font");
                // The brush must be a SolidColorBrush; its "#AARRGGBB" text loses "#" and alpha,
                // e.g. "#FF336699" becomes "#336699".
                if (Font_Color != null) BaseReportObj.AddAttributes(_doc, node, "Color", string.Format("#{0}", ((SolidColorBrush)Font_Color).Color.ToString().Substring(3)));
                if (Font_IsBold != null) BaseReportObj.AddAttributes(_doc, node, "IsBold", "true");
                if (Font_Size != null) BaseReportObj.AddAttributes(_doc, node, "Size", Font_Size.ToString());
                if (Font_IsUnderline != null) BaseReportObj.AddAttributes(_doc, node, "IsUnderline", "true");
                if (Font_IsItalic != null) BaseReportObj.AddAttributes(_doc, node, "IsItalic", "true");
                BaseReportObj.AddText(_doc, node, Value);
            }
            else BaseReportObj.AddText(_doc, _node, Value);
        }
    }
    /// <summary>
    /// A cell range with its list of colour conditions, read from and written to the same element
    /// layout.
    /// </summary>
    public class ConditionalFormatting
    {
        public string Range { get; set; }
        public List<Conditional> Conditional { get; set; }
        public ConditionalFormatting(XmlNode _node)
        {
            Conditional = new List<Conditional>();
            XmlNode node = _node.SelectSingleNode("Range");
            // Range is the text of the Range element's first child, so the element is expected to
            // contain text.
            if (node != null) Range = node.FirstChild.Value;
            var nodeList = _node.SelectNodes("Condition");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode _node_condition in nodeList)
                    Conditional.Add(new Conditional(_node_condition));
            }
        }
        /// <summary>
        /// Writes Range only when it was set, then one Condition element per entry, in list order.
        /// </summary>
        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            if (Range != null)
            {
                var node = BaseReportObj.AddElement(_doc, _node, "Range");
                BaseReportObj.AddText(_doc, node, Range);
            }
            foreach (var condition in Conditional)
            {
                XmlNode node = BaseReportObj.AddElement(_doc, _node, "Condition");
                condition.AddToXml(_doc, node);
            }
        }
    } 
    /// <summary>
    /// One condition: a value and a background colour, kept as both a System.Drawing colour and a
    /// WPF brush.
    /// </summary>
    public class Conditional
    { 
        public string Value { get; set; }
        private System.Drawing.Color color;
        public System.Drawing.Color Color
        {
            get
            {
                return color;
            }
            set
            {
                // Brush is rebuilt only when the colour changes; a Conditional whose colour is
                // never set keeps a null Brush.
                if (!System.Object.Equals(color, value))
                {
                    color = value;
                    Brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
                }
            }
        }
        public Brush Brush { get; private set; }
        public Conditional(XmlNode _node)
        {
            XmlNode node = _node.SelectSingleNode("Value");
            if (node != null) Value = node.FirstChild.Value;
            node = _node.SelectSingleNode("Format");
            if (node != null && node.Attributes != null)
            {
                if (node.Attributes["Style"] != null)
                {
                    // Drops the "background:" prefix; a "#" hex value goes through the WPF
                    // ColorConverter, and any other text is taken as a colour name.
                    var style = node.Attributes["Style"].Value.Replace("background:", "");
                    if (style.StartsWith("#"))
                    {
                        System.Windows.Media.Color _color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(style);
                        Color = System.Drawing.Color.FromArgb(_color.A, _color.R, _color.G, _color.B);
                    }
                    else Color = System.Drawing.Color.FromName(style);
                }
            }
        }
        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            string style;
            if (Value != null)
            {
                XmlNode node = BaseReportObj.AddElement(_doc, _node, "Value");
                BaseReportObj.AddText(_doc, node, Value);
            }
            XmlNode node_ = BaseReportObj.AddElement(_doc, _node, "Format");
            // For colours built from ARGB, Name is their hex ARGB text, so an opaque "ff336699" is
            // written as "background:#336699"; a name that does not start with "ff", such as
            // "Red", is written as it is.
            style = string.Format("background:{0}", Color.Name.StartsWith("ff") ? string.Format("#{0}", Color.Name.Substring(2)) : Color.Name);
            BaseReportObj.AddAttributes(_doc, node_, "Style", style);
        }
    } 
}
