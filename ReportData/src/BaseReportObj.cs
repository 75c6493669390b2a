/*
 * Reads the header of a report template from an XML file whose root element must be named Root:
 * sender and receiver, sources, styles, period intervals, models and properties. LoadFromFile
 * records the path and a checksum verdict, parses the XML, then hands the root to GetBaseObj,
 * which fills the properties section by section and leaves defaults where a section or attribute
 * is absent. Styles is filled before Models because each Model is built with that list. A few
 * setters raise PropertyChanged only on a real change, and the static Add helpers build the nodes
 * a subclass needs to write the template back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Converter;
using Wintellect.PowerCollections;

namespace ReportData
{
  public abstract class BaseReportObj : INotifyPropertyChanged
  {
    /// <summary>
    /// Set by LoadFromFile before any check or parsing, so it holds the path even if loading then
    /// throws.
    /// </summary>
    public string File_Name { get; set; }

    private string models_Name;

    /// <summary>
    /// Raises PropertyChanged only when the value differs, so assigning the same name again
    /// notifies no one.
    /// </summary>
    public string Models_Name
    {
      get
      {
        return models_Name;
      }

      set
      {
        if (models_Name != value)
        {
          models_Name = value;
          OnPropertyChanged("Models_Name");
        }
      }
    }

    public string Models_FullName { get; set; }

    public string Models_Code { get; set; }

    public Guid Models_GUID { get; set; }

    private string revision;
    /// <summary>
    /// Replaced by a new list on each GetBaseObj call and passed to every Model built there.
    /// </summary>
    public List<Style_> Styles { get; set; }

    public string Models_Revision
    {
      get
      {
        return revision;
      }

      set
      {
        if (revision != value)
        {
          revision = value;
          OnPropertyChanged("Models_Revision");
        }
      }
    }

    public DateTime Models_StoreDate { get; set; }

    public DateTime Models_StartedAt { get; set; }

    private string sender_Name;

    public string SendingData_Sender_Name
    {
      get
      {
        return sender_Name;
      }

      set
      {
        if (sender_Name != value)
        {
          sender_Name = value;
          OnPropertyChanged("SendingData_Sender_Name");
        }
      }
    }

    public Guid SendingData_Sender_Id { get; set; }

    public string SendingData_Sender_Code { get; set; }

    public string SendingData_Receiver_Name { get; set; }

    public Guid SendingData_Receiver_Id { get; set; }

    public string SendingData_Receiver_Code { get; set; }

    /// <summary>
    /// Created only when a Models element exists; without one it keeps its earlier value, which is
    /// null on a fresh object.
    /// </summary>
    public List<Model> Models { get; set; }

    public List<Source> Sources { get; set; }

    private string properties_Year;

    public string Properties_Year
    {
      get
      {
        return properties_Year;
      }

      set
      {
        if (properties_Year != value)
        {
          properties_Year = value;
          OnPropertyChanged("Properties_Year");
        }
      }
    }

    /// <summary>
    /// GetBaseObj only appends to this list and never clears it, so reading a second document adds
    /// to the pairs already held.
    /// </summary>
    public List<Pair<string, Interval>> CanEmptyValuesPrevPeriods = new List<Pair<string, Interval>>();

    /// <summary>
    /// Stays null if the document has no Properties element; otherwise holds the CheckSum text or
    /// "".
    /// </summary>
    public string Properties_CheckSum { get; private set; }

    public List<Part> Properties_FileNameCreationRule { get; set; }

    public List<Interval> Intervals { get; set; }

    public string Period_Name { get; set; }

    /// <summary>
    /// Set only by LoadFromFile, from Converter.Utils.ValidateCheckSum returning
    /// CheckSumValidEnum.Valid.
    /// </summary>
    public bool IsValidFile { get; private set; }

    public bool IsSuccess { get; set; }

    public bool Models_IsFGO { get; set; }

    public bool Models_IsSubjectRF { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    protected internal void OnPropertyChanged(string propertyName)
    {
      // Copying the delegate first means a handler removed between the null check and the call
      // cannot cause a null invocation.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The checksum verdict is taken before parsing, so IsValidFile is set even when Load throws on
    /// malformed XML or the root has another name and ArgumentOutOfRangeException is raised.
    /// </summary>
    public XmlDocument LoadFromFile(string _file_name)
    {
      File_Name = _file_name;

      IsValidFile = Converter.Utils.ValidateCheckSum(_file_name) == CheckSumValidEnum.Valid;
      XmlDocument doc = new XmlDocument();
      doc.Load(_file_name);
      if (doc.DocumentElement != null)
      {
        if (doc.DocumentElement.LocalName == "Root")
          GetBaseObj(doc.DocumentElement);
        else
        {
          throw new ArgumentOutOfRangeException("_file_name");
        }
      }
      return doc;
    }

    /// <summary>
    /// Each section is looked up as a direct child of _node; Sources, Styles and Intervals are
    /// always reset to new lists, while the scalar properties change only when their node or
    /// attribute is present.
    /// </summary>
    public void GetBaseObj(XmlNode _node)
    {
      XmlNode node = _node.SelectSingleNode("SendingData");
      if (node != null)
        foreach (XmlNode _node1 in node)
        {
          if (_node1 == null)
            continue;
          switch (_node1.Name)
          {
            case "Sender":
              if (_node1.Attributes != null)
              {
                // Missing Name or Code becomes "", a missing Id becomes Guid.Empty; an Id that is
                // not a valid Guid string makes the Guid constructor throw FormatException.
                SendingData_Sender_Name = _node1.Attributes["Name"] == null ? "" : _node1.Attributes["Name"].Value;
                SendingData_Sender_Id = _node1.Attributes["Id"] == null
                    ? new Guid()
                    : new Guid(_node1.Attributes["Id"].Value);
                SendingData_Sender_Code = _node1.Attributes["Code"] == null ? "" : _node1.Attributes["Code"].Value;
              }
              break;
            case "Receiver":
              if (_node1.Attributes != null)
              {
                SendingData_Receiver_Name = _node1.Attributes["Name"] == null ? "" : _node1.Attributes["Name"].Value;
                SendingData_Receiver_Id = _node1.Attributes["Id"] == null
                    ? new Guid()
                    : new Guid(_node1.Attributes["Id"].Value);
                SendingData_Receiver_Code = _node1.Attributes["Code"] == null ? "" : _node1.Attributes["Code"].Value;
              }
              break;
          }
        }
      Sources = new List<Source>();
      XmlNode node_source = _node.SelectSingleNode("Sources");
      if (node_source != null)
      {
        XmlNodeList list = node_source.SelectNodes("Source");
        if (list != null)
          foreach (XmlNode source in list)
            if (source != null)
              Sources.Add(new Source(source));
      }
      // Must stay ahead of the Models block, since each Model receives this list.
      Styles = new List<Style_>();
      XmlNode node_style = _node.SelectSingleNode("Styles");
      if (node_style != null)
      {
        XmlNodeList list = node_style.SelectNodes("Style");
        if (list != null)
          foreach (XmlNode style in list)
            if (style != null)
              Styles.Add(new Style_(style));
      }
      Intervals = new List<Interval>();
      XmlNode node_period = _node.SelectSingleNode("Period");
      if (node_period != null)
      {
        // Period_Name is assigned only when the attribute exists, otherwise it keeps its previous
        // value.
        if (node_period.Attributes != null && node_period.Attributes["Name"] != null)
          Period_Name = node_period.Attributes["Name"].Value;
        XmlNode node_intervals = node_period.SelectSingleNode("Intervals");
        if (node_intervals != null)
        {
          XmlNodeList list = node_intervals.SelectNodes("Interval");
          if (list != null)
            foreach (XmlNode interval in list)
              if (interval != null)
                Intervals.Add(new Interval(interval));
        }
      }
      node = _node.SelectSingleNode("Models");
      if (node != null)
      {
        if (node.Attributes != null)
        {
          if (node.Attributes["Name"] != null)
            Models_Name = node.Attributes["Name"].Value;
          if (node.Attributes["FullName"] != null)
            Models_FullName = node.Attributes["FullName"].Value;
          if (node.Attributes["Code"] != null)
            Models_Code = node.Attributes["Code"].Value;
          // Reset to Guid.Empty first so a missing GUID attribute does not leave an earlier value
          // in place.
          Models_GUID = new Guid();
          if (node.Attributes["GUID"] != null)
            Models_GUID = new Guid(node.Attributes["GUID"].Value);
          if (node.Attributes["Revision"] != null)
            Models_Revision = node.Attributes["Revision"].Value;
          // Convert.ToBoolean accepts "True" or "False" in any case and throws FormatException
          // otherwise; SaveToXml writes exactly those words.
          if (node.Attributes["IsFGO"] != null)
            Models_IsFGO = Convert.ToBoolean(node.Attributes["IsFGO"].Value);
          if (node.Attributes["IsSubjectRF"] != null)
            Models_IsSubjectRF = Convert.ToBoolean(node.Attributes["IsSubjectRF"].Value);
          // Parsed with the current culture; SaveToXml writes StoreDate and StartedAt as
          // yyyy-MM-dd HH:mm:ss.
          if (node.Attributes["StartedAt"] != null)
            Models_StartedAt = Convert.ToDateTime(node.Attributes["StartedAt"].Value);
          if (node.Attributes["StoreDate"] != null)
            Models_StoreDate = Convert.ToDateTime(node.Attributes["StoreDate"].Value);
        }
        Models = new List<Model>();
        XmlNodeList list_model = node.SelectNodes("Model");
        if (list_model != null)
          foreach (XmlNode node1 in list_model)
            if (node1 != null)
              Models.Add(new Model(this, node1, Styles));
      }
      node = _node.SelectSingleNode("Properties");
      if (node != null)
      {
        XmlNode node_year = node.SelectSingleNode("Year");
        // Taken only when the first child is a text node, so an empty Year element leaves the
        // previous value.
        if (node_year != null && node_year.FirstChild != null && node_year.FirstChild.NodeType == XmlNodeType.Text)
          Properties_Year = node_year.FirstChild.Value;
        XmlNode node_rule = node.SelectSingleNode("FileNameCreationRule");
        if (node_rule != null)
        {
          XmlNode node_parts = node_rule.SelectSingleNode("Parts");
          if (node_parts != null)
          {
            XmlNodeList list = node_parts.SelectNodes("Part");
            if (list != null)
            {
              Properties_FileNameCreationRule = new List<Part>();
              foreach (XmlNode node1 in list)
                Properties_FileNameCreationRule.Add(new Part(node1));
            }
          }
        }
        XmlNode node_can_prev = node.SelectSingleNode("CanEmptyValuesPrevPeriods");
        if (node_can_prev != null)
        {
          XmlNodeList list = node_can_prev.SelectNodes("Period");
          if (list != null)
          {
            foreach (XmlNode node1 in list)
              if (node1 != null)
              {
                // A Period without Year or Interval still yields a pair, holding "" and null
                // respectively.
                string year = "";
                Interval interval = null;
                XmlNode node_year1 = node1.SelectSingleNode("Year");
                if (node_year1 != null && node_year1.FirstChild != null && node_year1.FirstChild.NodeType == XmlNodeType.Text)
                  year = node_year1.FirstChild.Value;
                XmlNode node_interval = node1.SelectSingleNode("Interval");
                if (node_interval != null) interval = new Interval(node_interval);
                CanEmptyValuesPrevPeriods.Add(new Pair<string, Interval>(year, interval));
              }
          }
        }
        XmlNode node_check = node.SelectSingleNode("CheckSum");
        if (node_check != null && node_check.FirstChild != null && node_check.FirstChild.NodeType == XmlNodeType.Text)
          Properties_CheckSum = node_check.FirstChild.Value;
        else
          Properties_CheckSum = "";
      }
    }

    /// <summary>
    /// SetNamedItem replaces an attribute of the same name, so calling twice with one name keeps
    /// the last value; _node must be an element, since other node types have no Attributes
    /// collection.
    /// </summary>
    public static void AddAttributes(XmlDocument _doc, XmlNode _node, string _name, string _value)
    {
      XmlNode node_attribute = _doc.CreateNode(XmlNodeType.Attribute, _name, "");
      node_attribute.Value = _value;
      _node.Attributes.SetNamedItem(node_attribute);
    }

    /// <summary>
    /// Appends after existing children and returns the new element so callers can nest further
    /// nodes under it.
    /// </summary>
    public static XmlNode AddElement(XmlDocument _doc, XmlNode _node, string _name)
    {
      XmlNode node_element = _doc.CreateNode(XmlNodeType.Element, _name, "");
      _node.AppendChild(node_element);
      return node_element;
    }

    public static void AddText(XmlDocument _doc, XmlNode _node, string _value)
    {
      XmlNode node_text = _doc.CreateNode(XmlNodeType.Text, "", "");
      node_text.Value = _value;
      _node.AppendChild(node_text);
    }

    public Source GetSourceById(string _guid)
    {
      // Matches case-insensitively against the Guid string of every sheet in every source and
      // returns the first source with a hit, or null; Guid.ToString gives the hyphenated form, so
      // an id written with braces never matches.
      return Sources.FirstOrDefault(source => source.SheetNames.Any(pair => pair.Second.First.ToString().ToLower() == _guid.ToLower()));
    }

    /// <summary>
    /// Moves keyboard focus to the next element, so a control being edited loses focus before the
    /// caller reads the properties; when nothing focused is a UIElement it does nothing.
    /// </summary>
    public static void ClearFocus()
    {
      var direction = FocusNavigationDirection.Next;
      var request = new TraversalRequest(direction);
      var elementWithFocusKeybord = Keyboard.FocusedElement as UIElement;
      if (elementWithFocusKeybord != null) elementWithFocusKeybord.MoveFocus(request);
    }
  }
}
