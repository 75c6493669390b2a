/*
 * Loads a report, together with the reports shown beside it, from an XML file. It also writes the
 * whole report back to XML in the save directory and turns Word-style paragraph text into flow
 * documents. Reading goes through GetObj for the models, period and properties sections, and each
 * Child node is parsed as its own ReportObj. Saving builds a skeleton document with fixed
 * sections, fills it through AddToXml and appends each Child. The result is saved under the name
 * from GetFileName, and a checksum is recorded for the file. Child carries a nested report plus
 * the flag that decides whether its full content or only permission attributes are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.IO;
using Microsoft.Office.Interop.Excel;
using Converter;
using System.Security.Cryptography;
using System.Reflection;
using Utils;
using System.Collections;
using Wintellect.PowerCollections;

namespace ReportData
{
    public class ReportObj : BaseReportObj
    {
        /// <summary>
        /// Directory that both SaveToXml overloads combine with the generated file name. It is
        /// static and must be set before any report is saved, since Path.Combine rejects a null
        /// path.
        /// </summary>
        public static string Config_SaveDirReport;

        private string present_text;

        public string Present_text
        {
            get
            {
                return this.present_text;
            }
            set
            {
                // The change notification is raised only when the value actually differs, so
                // assigning the same text twice fires one event.
                if (this.present_text != value)
                {
                    this.present_text = value;
                    this.OnPropertyChanged("Present_text");
                }
            }
        }
        public DateTime Models_UploadDate { get; set; }
        public Interval Interval { get; set; }
        public Guid Models_GUID_Template { get; set; }
        public bool? Models_HasTerritoryItems { get; set; }

        #region Свойства из property
        public bool NotViewWarning { get; set; }

        public bool IsCanEmptyValuePrevPeriod
        {
            get
            {
                // True when some entry has the report's year as First and an interval whose Key
                // equals the current Interval's Key. An entry with a null interval never matches.
                // For example, year "Y" with interval key K matches only an entry ("Y", interval
                // with key K).
                foreach (var s in CanEmptyValuesPrevPeriods)
                    if (s.First == this.Properties_Year && s.Second != null && s.Second.Key == Interval.Key)
                        return true;
                return false;
            }
        }
        #endregion
        #region Список отчетов видимых при заполнении отчета - Children
        /// <summary>
        /// Список отчетов видимых при заполнении отчета
        /// </summary>
        public List<Child> Children = new List<Child>();
        #endregion

        /// <summary>
        /// Used for child reports, which are filled afterwards through GetBaseObj and GetObj.
        /// </summary>
        public ReportObj() { }

        /// <summary>
        /// Конструктор-конвертирует xml-узел в объект отчета
        ///     считывает только список отчетов видимых при заполнении отчета
        /// </summary>
        /// <param name="_file_name"></param>
        public ReportObj(string _file_name)
        {
            // Recreated so that a file without a Children node still leaves an empty list.
            this.Children = new List<Child>();

            // Only GetObj runs on the root here, while each child node below gets both GetBaseObj
            // and GetObj.
            XmlDocument doc = LoadFromFile(_file_name);
            if (doc.DocumentElement != null)
            {
                GetObj(doc.DocumentElement);

                XmlNode xmlChildren = doc.DocumentElement.SelectSingleNode("Children");
                if (xmlChildren != null)
                {
                    XmlNodeList xmlChildrenChild = xmlChildren.SelectNodes("Child");
                    if (xmlChildrenChild != null)
                        foreach (XmlNode xmlChild in xmlChildrenChild)
                        {
                            // Missing attributes default to empty strings and IsLoad false, so a
                            // bare Child node becomes an unloaded child with empty permission
                            // fields.
                            string name = "", myLabelTag = "", permissionComment = "", permissionCode = "";
                            bool isLoad = false;
                            if (xmlChild.Attributes != null)
                            {
                                if (xmlChild.Attributes["Name"] != null) name = xmlChild.Attributes["Name"].Value;
                                if (xmlChild.Attributes["Code"] != null) myLabelTag = xmlChild.Attributes["Code"].Value;
                                if (xmlChild.Attributes["IsLoad"] != null) isLoad = Convert.ToBoolean(xmlChild.Attributes["IsLoad"].Value);
                                if (xmlChild.Attributes["PermissionOnEmptyComment"] != null) permissionComment = xmlChild.Attributes["PermissionOnEmptyComment"].Value;
                                if (xmlChild.Attributes["PermissionOnEmptyCode"] != null) permissionCode = xmlChild.Attributes["PermissionOnEmptyCode"].Value;
                            }
                            // Each child is parsed from its own Child element, which holds the
                            // same section layout that Child.AddToXmlChild writes when IsLoad is
                            // true.
                            var _report = new ReportObj();
                            _report.GetBaseObj(xmlChild);
                            _report.GetObj(xmlChild);
                            this.Children.Add(new Child(_report, name, myLabelTag, isLoad, permissionComment, permissionCode));
                        }
                }
            }
        }

        /// <summary>
        /// Конвертирует xml-узел в объект отчета
        /// </summary>
        /// <param name="_node"></param>
        public void GetObj(XmlNode _node)
        {
            #region Models
            XmlNode xmlModels = _node.SelectSingleNode("Models");
            if (xmlModels != null)
                if (xmlModels.Attributes != null)
                {
                    // A Models node without the GUID_Template attribute clears any earlier
                    // template. A Models node with no attributes at all leaves it untouched.
                    Models_GUID_Template = new Guid(); // Guid.Empty
                    if (xmlModels.Attributes["GUID_Template"] != null)
                        Models_GUID_Template = new Guid(xmlModels.Attributes["GUID_Template"].Value);
                    // Convert.ToDateTime parses with the current culture; AddToXml writes this
                    // value as yyyy-MM-dd HH:mm:ss.
                    if (xmlModels.Attributes["UploadDate"] != null)
                        Models_UploadDate = Convert.ToDateTime(xmlModels.Attributes["UploadDate"].Value);
                    if (xmlModels.Attributes["HasTerritoryItems"] != null)
                        Models_HasTerritoryItems = Convert.ToBoolean(xmlModels.Attributes["HasTerritoryItems"].Value);
                }
            #endregion
            #region Period 
            XmlNode xmlPeriod = _node.SelectSingleNode("Period");
            if (xmlPeriod != null)
            {
                XmlNode xmlInterval = xmlPeriod.SelectSingleNode("Interval");
                if (xmlInterval != null)
                {
                    Interval = new Interval(xmlInterval);
                    // SetPresent receives Properties_Year as it stands when GetObj runs, so the
                    // year has to be loaded beforehand.
                    Present_text = this.Interval.SetPresent(Properties_Year);
                }
            }
            #endregion
            XmlNode xmlProperties = _node.SelectSingleNode("Properties");
            if (xmlProperties != null)
            {
                XmlNode xmlNotViewWarning = xmlProperties.SelectSingleNode("NotViewWarning");
                // Set to false when the element is missing or has no text child, but only if a
                // Properties node exists; without one the previous value stays. The text is the
                // True/False string that AddToXml writes.
                if (xmlNotViewWarning != null && xmlNotViewWarning.FirstChild != null && xmlNotViewWarning.FirstChild.NodeType == XmlNodeType.Text)
                    NotViewWarning = Convert.ToBoolean(xmlNotViewWarning.FirstChild.Value);
                else NotViewWarning = false;
            }
        }

        /// <summary>
        /// Сохраняет отчет в xml
        /// </summary>
        /// <returns></returns>
        public MessageBoxResult SaveToXml(string _old_Period, IEnumerable<Converter.Data.OrgMember> _members, bool _visible_ok = true, string _tree = "")
        {
            // The steps run in a fixed order: focus is cleared, the file name is taken from
            // current properties, the XML is built, the optional tree is pasted in, the file is
            // saved, and then its checksum is written.
            ClearFocus();
            string fileName = GetFileName();
            XmlDocument _doc = AddToXml(_members);
            if (!_tree.IsNullOrEmpty())
            {
                // The Tree element always exists because the skeleton from AddToXml includes it.
                // Its inner XML is replaced by the raw _tree markup, which must be well-formed.
                System.Xml.XmlNode _n = _doc.DocumentElement.SelectSingleNode("Tree");
                _n.InnerXml = _tree;
            }
            string fullFileName = System.IO.Path.Combine(Config_SaveDirReport, fileName);
            // XmlDocument.Save overwrites an existing file with the same generated name.
            _doc.Save(fullFileName);
            // контрольная сумма
            Converter.Utils.SaveCheckSum(fullFileName);

            if (_visible_ok)
                MessageBox.Show("Сохранение выполнено!", "Сохранение отчета", MessageBoxButton.OK, MessageBoxImage.Asterisk);


            // Always returns Yes; the message box result is not used.
            return MessageBoxResult.Yes;
        }

        /// <summary>
        /// Сохраняет отчет в xml
        /// </summary>
        /// <returns></returns>
        public MessageBoxResult SaveToXml(XmlDocument _doc, bool _visible_ok = true)
        {
            // Saves a document that is already built instead of building one, but the file name
            // still comes from this report's current properties.
            ClearFocus();
            string fileName = GetFileName();

            string fullFileName = System.IO.Path.Combine(Config_SaveDirReport, fileName);
            _doc.Save(fullFileName);
            // контрольная сумма
            Converter.Utils.SaveCheckSum(fullFileName);

            if (_visible_ok)
                MessageBox.Show("Сохранение выполнено!", "Сохранение отчета", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            return MessageBoxResult.Yes;
        }

        public XmlDocument AddToXml(IEnumerable<Converter.Data.OrgMember> _members)
        {
            XmlDocument _doc = new XmlDocument();
            // The skeleton fixes the order of sections in the saved file. It provides every
            // element that AddToXml looks up by name, including Tree, which only the first
            // SaveToXml overload fills.
            _doc.LoadXml(@"<?xml version='1.0' encoding='utf-16'?><Root><Sources></Sources><SendingData></SendingData><Styles></Styles><Properties></Properties><Period></Period><Models></Models><OrgMembers></OrgMembers><Children></Children><Tree></Tree></Root>");
            AddToXml(_doc, _doc.DocumentElement, _members);
            // Children are appended after the report's own sections, each through
            // Child.AddToXmlChild with the same member list.
            var _children = _doc.DocumentElement.SelectSingleNode("Children");
            foreach (Child child in Children)
            {
                child.AddToXmlChild(_doc, _children, _members);
            }
            return _doc;
        }
        /// <summary>
        /// Конвертирует и добавляет объект отчета в xml-узел (Сохранение отчета)
        ///     списка отчетов видимых при заполнении отчета
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_node"></param>
        public void AddToXml(XmlDocument _doc, XmlNode _node, IEnumerable<Converter.Data.OrgMember> _members)
        {
            // All seven section nodes must already exist under _node. The skeleton provides them
            // for the root, and Child.AddToXmlChild creates them for a loaded child.
            XmlNode xmlModels = _node.SelectSingleNode("Models");
            XmlNode xmlSources = _node.SelectSingleNode("Sources");
            XmlNode xmlSendingData = _node.SelectSingleNode("SendingData");
            XmlNode xmlStyles = _node.SelectSingleNode("Styles");
            XmlNode xmlProperties = _node.SelectSingleNode("Properties");
            XmlNode xmlPeriod = _node.SelectSingleNode("Period");
            XmlNode xmlMembers = _node.SelectSingleNode("OrgMembers");
            #region Sources
            if (Sources != null && Sources.Count > 0)
            {
                foreach (var source in Sources)
                {
                    var xmlSource = AddElement(_doc, xmlSources, "Source");
                    if (source.Parts != null && source.Parts.Count > 0)
                    {
                        var xmlSourceFileNameCreationRule = AddElement(_doc, xmlSource, "FileNameCreationRule");
                        var xmlSourceParts = AddElement(_doc, xmlSourceFileNameCreationRule, "Parts");
                        foreach (var part in source.Parts)
                            AddPart(_doc, xmlSourceParts, part);
                    }
                    if (source.SheetNames != null && source.SheetNames.Count > 0)
                    {
                        foreach (var item in source.SheetNames)
                        {
                            var _item = item;
                            // The sheet name text is left out when First is null. ID comes from
                            // Second.First, and the optional Description from Second.Second.
                            var xmlSheetName = AddElement(_doc, xmlSource, "SheetName");
                            if (_item.First != null)
                                AddText(_doc, xmlSheetName, _item.First);
                            AddAttributes(_doc, xmlSheetName, "ID", _item.Second.First.ToString());
                            if (_item.Second.Second != null)
                                AddAttributes(_doc, xmlSheetName, "Description", _item.Second.Second);
                        }
                    }
                }
            }
            #endregion

            #region SendingData
            // наименования могут измениться в течение истории производства этого отчета
            //    и они записываются при формировании, чтобы в просмотре это не влияло

            XmlNode xmlSender = AddElement(_doc, xmlSendingData, "Sender");
            // Sender Id is always written; Name and Code only when not null.
            if (SendingData_Sender_Name != null)
                AddAttributes(_doc, xmlSender, "Name", SendingData_Sender_Name);

            AddAttributes(_doc, xmlSender, "Id", SendingData_Sender_Id.ToString());

            if (SendingData_Sender_Code != null)
                AddAttributes(_doc, xmlSender, "Code", SendingData_Sender_Code);
            // When a sender code is known, the receiver is replaced by the sender's non-transit
            // parent before it is written, and the new values are kept in the SendingData_Receiver
            // properties. Any exception is swallowed, leaving assignments made before the failing
            // step in place. For example, an Id that is not a valid GUID string stops after the
            // name has already been updated.
            if (SendingData_Sender_Code != null)
            {
                try
                {
                    var orgNode = MonitoringInput.Distribute.Member.GetNotTransitParent(SendingData_Sender_Code);
                    if (orgNode != null)
                    {
                        if (SendingData_Receiver_Name != orgNode.Name)
                            SendingData_Receiver_Name = orgNode.Name;

                        if (SendingData_Receiver_Id != new Guid(orgNode.Id))
                            SendingData_Receiver_Id = new Guid(orgNode.Id);

                        if (SendingData_Receiver_Code != orgNode.Code)
                            SendingData_Receiver_Code = orgNode.Code;
                    }
                }
                catch { }
            }

            // Written after the lookup, so the receiver carries the refreshed values; Id is always
            // present.
            XmlNode xmlReceiver = AddElement(_doc, xmlSendingData, "Receiver");
            if (SendingData_Receiver_Name != null)
                AddAttributes(_doc, xmlReceiver, "Name", SendingData_Receiver_Name);

            AddAttributes(_doc, xmlReceiver, "Id", SendingData_Receiver_Id.ToString());

            if (SendingData_Receiver_Code != null)
                AddAttributes(_doc, xmlReceiver, "Code", SendingData_Receiver_Code);
            #endregion

            #region Styles
            if (Styles != null && Styles.Count > 0)
            {
                foreach (var style in Styles)
                {
                    var xmlStyle = AddElement(_doc, xmlStyles, "Style");
                    style.AddToXml(_doc, xmlStyle);
                }
            }
            #endregion
            #region Properties
            // The Year element is always written, with text only when the year is not empty.
            XmlNode xmlYear = AddElement(_doc, xmlProperties, "Year");
            if (!string.IsNullOrEmpty(Properties_Year))
                AddText(_doc, xmlYear, Properties_Year);

            // Each allowed previous period becomes a Period element with its Year text and, when
            // present, its Interval. IsCanEmptyValuePrevPeriod checks against these same entries.
            if (CanEmptyValuesPrevPeriods.Count > 0)
            {
                XmlNode xmlCanEmptyValuesPrevPeriods = AddElement(_doc, xmlProperties, "CanEmptyValuesPrevPeriods");
                foreach (var period in CanEmptyValuesPrevPeriods)
                {
                    XmlNode xmlPeriod2 = AddElement(_doc, xmlCanEmptyValuesPrevPeriods, "Period");
                    XmlNode xmlYear2 = AddElement(_doc, xmlPeriod2, "Year");
                    AddText(_doc, xmlYear2, period.First);
                    if (period.Second != null)
                    {
                        XmlNode xmlInterval = AddElement(_doc, xmlPeriod2, "Interval");
                        period.Second.AddToXml(_doc, xmlInterval);
                    }
                }
            }

            // Written even when there is no rule, which leaves an empty Parts element.
            XmlNode xmlFileNameCreationRule = AddElement(_doc, xmlProperties, "FileNameCreationRule");
            XmlNode xmlParts = AddElement(_doc, xmlFileNameCreationRule, "Parts");
            if (Properties_FileNameCreationRule != null)
            {
                foreach (var part in Properties_FileNameCreationRule)
                    AddPart(_doc, xmlParts, part);
            }

            XmlNode xmlNotViewWarning = AddElement(_doc, xmlProperties, "NotViewWarning");
            // bool.ToString gives True or False, which GetObj reads back with Convert.ToBoolean.
            AddText(_doc, xmlNotViewWarning, NotViewWarning.ToString());

            XmlNode xmlCheckSum = AddElement(_doc, xmlProperties, "CheckSum");
            AddText(_doc, xmlCheckSum, Properties_CheckSum);

            XmlNode xmlMonitoringSoftwareVersion = AddElement(_doc, xmlProperties, "MonitoringSoftwareVersion");
            // Records the version of the running entry assembly.
            AddText(_doc, xmlMonitoringSoftwareVersion, System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());
            #endregion
            #region Period
            if (Period_Name != null)
                AddAttributes(_doc, xmlPeriod, "Name", Period_Name);
            if (Interval != null)
            {
                XmlNode xmlInterval = AddElement(_doc, xmlPeriod, "Interval");
                Interval.AddToXml(_doc, xmlInterval);
            }
            var xmlIntervals = AddElement(_doc, xmlPeriod, "Intervals");
            if (Intervals != null)
                foreach (var interval in Intervals)
                {
                    var xmlInterval = AddElement(_doc, xmlIntervals, "Interval");
                    interval.AddToXml(_doc, xmlInterval);
                }
            #endregion
            #region Models
            // Время запаковки для визуального сравнению отчетов в проекте (когда включен конструктор)
            AddAttributes(_doc, xmlModels, "StoreDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // DateTime.MinValue marks an unset date, so UploadDate and StartedAt are left out in
            // that case. GetFileName uses the same check to decide whether to append a timestamp.
            if (Models_UploadDate != DateTime.MinValue)
                AddAttributes(_doc, xmlModels, "UploadDate", Models_UploadDate.ToString("yyyy-MM-dd HH:mm:ss"));
            if (Models_StartedAt != DateTime.MinValue)
                AddAttributes(_doc, xmlModels, "StartedAt", Models_StartedAt.ToString("yyyy-MM-dd HH:mm:ss"));

            if (Models_Name != null)
                AddAttributes(_doc, xmlModels, "Name", Models_Name);
            if (Models_FullName != null)
                AddAttributes(_doc, xmlModels, "FullName", Models_FullName);
            if (Models_Code != null)
                AddAttributes(_doc, xmlModels, "Code", Models_Code);

            // Both GUIDs are always written, so an unset template is stored as the empty GUID.
            AddAttributes(_doc, xmlModels, "GUID", Models_GUID.ToString());

            AddAttributes(_doc, xmlModels, "GUID_Template", Models_GUID_Template.ToString());

            // Nullable: the attribute is left out when no value is set and otherwise holds True or
            // False.
            if (Models_HasTerritoryItems != null)
                AddAttributes(_doc, xmlModels, "HasTerritoryItems", Models_HasTerritoryItems.ToString());

            if (Models_Revision != null)
                AddAttributes(_doc, xmlModels, "Revision", Models_Revision);

            AddAttributes(_doc, xmlModels, "IsFGO", Models_IsFGO.ToString());
            AddAttributes(_doc, xmlModels, "IsSubjectRF", Models_IsSubjectRF.ToString());
            // Each Model is written into its own Model element, and Model.AddToXml chooses the
            // Word or worksheet layout.
            if (Models != null)
                foreach (var _model in Models)
                {
                    var xmlModel = AddElement(_doc, xmlModels, "Model");
                    _model.AddToXml(_doc, xmlModel);
                }
            #endregion
            #region OrgMembers
            // Members come from the caller, not from the report. A null sequence leaves the
            // OrgMembers element empty.
            if (_members != null)
                foreach (var _om in _members)
                {
                    var xmlMember = AddElement(_doc, xmlMembers, "OrgMember");
                    AddToXml_orgMember(_om, _doc, xmlMember);
                }
            #endregion
        }

        /// <summary>
        /// Writes one member and recurses into its Children, nesting OrgMember elements as deep as
        /// the member tree. Null FullName, Post and Rank become empty attributes, so those three
        /// attributes are always present.
        /// </summary>
        private void AddToXml_orgMember(Converter.Data.OrgMember _member, XmlDocument _doc, XmlNode _node)
        {
            AddAttributes(_doc, _node, "FullName", _member.FullName ?? "");
            AddAttributes(_doc, _node, "Post", _member.Post ?? "");
            AddAttributes(_doc, _node, "Rank", _member.Rank ?? "");
            // Phones, Emails and Children elements are created whenever their collection is not
            // null, even if it is empty.
            if (_member.PhoneCollection != null)
            {
                var xmlPhones = AddElement(_doc, _node, "Phones");
                foreach (var _contact in _member.PhoneCollection)
                    AddPhoneOrEmail(_doc, xmlPhones, _contact, "Phone");
            }

            if (_member.EmailCollection != null)
            {
                var xmlEmails = AddElement(_doc, _node, "Emails");
                foreach (var _contact in _member.EmailCollection)
                    AddPhoneOrEmail(_doc, xmlEmails, _contact, "Email");
            }

            if (_member.Children != null)
            {
                var xmlMembers = AddElement(_doc, _node, "Children");
                foreach (var _member2 in _member.Children)
                {
                    var xmlMember = AddElement(_doc, xmlMembers, "OrgMember");
                    AddToXml_orgMember(_member2, _doc, xmlMember);
                }
            }
        }

        private void AddPhoneOrEmail(XmlDocument _doc, XmlNode _node, Converter.Data.BaseContactData _date, string _name)
        {
            var xmlPhone = AddElement(_doc, _node, _name);
            AddText(_doc, xmlPhone, _date.Value);
            // The contact value is always written as text; DataType is added only when it is not
            // empty.
            if (!string.IsNullOrEmpty(_date.DataType))
                AddAttributes(_doc, xmlPhone, "DataType", _date.DataType);
        }

        /// <summary>
        /// Возвращает имя файла с учетом правил формирования имен файлов
        /// </summary>
        /// <returns></returns>
        public string GetFileName()
        {
            // Parts are joined with $ in a fixed order: name, revision, sender code, period and
            // upload timestamp, then .rptm is appended. With no upload date the timestamp is
            // empty, so name A, revision 1, code C and period P give A$1$C$P$.rptm. Two saves with
            // equal parts write to the same file.
            return $"{Models_Name}${Models_Revision}${SendingData_Sender_Code}${GetPeriod()}${(Models_UploadDate != DateTime.MinValue ? Models_UploadDate.ToString("yyyyMMddHHmmss") : "")}{".rptm"}";
        }

        public string GetPeriod()
        {
            return GetPeriod(Properties_Year, Interval);
        }
        /// <summary>
        /// Builds the year, Start.Second and Start.First, then a dash and the same for End, each
        /// number left-padded with zeros to two digits. Year Y with Start (5, 3) and End (30, 12)
        /// gives Y0305-Y1230; the one year string is used on both sides.
        /// </summary>
        public static string GetPeriod(string _year, Interval _interval)
        {
            return $"{_year}{_interval.Start.Second.ToString().PadLeft(2, '0')}{_interval.Start.First.ToString().PadLeft(2, '0')}-{_year}{_interval.End.Second.ToString().PadLeft(2, '0')}{_interval.End.First.ToString().PadLeft(2, '0')}";
        }

        #region AddToXml
        /// <summary>
        /// A part is written in one of three forms, checked in order: literal Value text, a
        /// Reference with Element and an optional Attribute, or an Operation with a Name and
        /// arguments.
        /// </summary>
        private void AddPart(XmlDocument _doc, XmlNode _node, Part _part)
        {
            var xmlPart = AddElement(_doc, _node, "Part");
            if (_part.Value != null)
                AddText(_doc, xmlPart, _part.Value);
            else if (_part.Reference.First != null)
            {
                XmlNode xmlReference = AddElement(_doc, xmlPart, "Reference");
                AddAttributes(_doc, xmlReference, "Element", _part.Reference.First);
                if (!string.IsNullOrEmpty(_part.Reference.Second))
                    AddAttributes(_doc, xmlReference, "Attribute", _part.Reference.Second);
            }
            else
            {
                var xmlOperation = AddElement(_doc, xmlPart, "Operation");
                AddAttributes(_doc, xmlOperation, "Name", _part.Operation.Name);
                foreach (var argument in _part.Operation.Arguments)
                {
                    var xmlArgument = AddElement(_doc, xmlOperation, "Argument");
                    // A string argument is written as text. Any other argument is cast to
                    // Pair<string, string> and written as a Reference, so an argument of another
                    // type throws InvalidCastException.
                    if (argument is string _arg)
                        AddText(_doc, xmlArgument, _arg);
                    else
                    {
                        var xmlarg = (Pair<string, string>)argument;
                        XmlNode xmlReference = AddElement(_doc, xmlArgument, "Reference");
                        AddAttributes(_doc, xmlReference, "Element", xmlarg.First);
                        if (!string.IsNullOrEmpty(xmlarg.Second))
                            AddAttributes(_doc, xmlReference, "Attribute", xmlarg.Second);
                    }
                }
            }
        }
        #endregion

        #region Converting

        public void ConvertValuesToDocument()
        {
            // Only Word models are visited. A table entry (null Paragraph) has each of its
            // Paragraphs converted; a plain entry has just its own.
            foreach (Model _model in this.Models.Where(o => o.IsWord))
            {
                foreach (ParagraphOrTable _paragraphOrTable in _model.ParagraphOrTables)
                {
                    if (_paragraphOrTable.Paragraph != null)
                        this.ConvertValuesToDocument(_paragraphOrTable.Paragraph);
                    else
                        foreach (Paragraph _paragraph in _paragraphOrTable.Paragraphs)
                            this.ConvertValuesToDocument(_paragraph);
                }
            }
        }
        public void ConvertValuesToDocument(Paragraph _paragraph)
        {
            // Readonly paragraphs keep their current Document. Every other paragraph gets a new
            // FlowDocument holding one paragraph with a single span of its Text, styled by its
            // FontAndParagraphFormat style. This replaces any earlier document.
            if (!_paragraph.IsReadonly)
            {
                System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
                System.Windows.Documents.Span span = new System.Windows.Documents.Span();
                span.Inlines.Add(_paragraph.Text);
                span.Style = _paragraph.FontAndParagraphFormat.Style;
                paragraph.Inlines.Add(span);
                _paragraph.Document = new System.Windows.Documents.FlowDocument(paragraph);
            }
        }
        #endregion
    }
    public class Child
    {
        public string Name { get; set; }
        public string Code { get; set; }

        public bool IsLoad { get; set; }

        public ReportObj ReportObj { get; set; }

        public string PermissionOnEmptyComment { get; set; }
        public string PermissionOnEmptyCode { get; set; }

        /// <summary>
        /// This overload leaves both permission fields null.
        /// </summary>
        public Child(ReportObj _reportObj, string _name, string _code, bool _isLoad)
        {
            Name = _name;
            Code = _code;
            IsLoad = _isLoad;
            ReportObj = _reportObj;
        }

        public Child(ReportObj _reportObj, string _name, string _code, bool _isLoad, string _permissionComment, string _permissionCode)
        {
            Name = _name;
            Code = _code;
            IsLoad = _isLoad;
            ReportObj = _reportObj;
            PermissionOnEmptyComment = _permissionComment;
            PermissionOnEmptyCode = _permissionCode;
        }

        public void AddToXmlChild(XmlDocument _doc, XmlNode _children, IEnumerable<Converter.Data.OrgMember> _members)
        {
            // Name and Code are written only when not empty; IsLoad is always written, as True or
            // False.
            var xmlChild = BaseReportObj.AddElement(_doc, _children, "Child");
            if (!string.IsNullOrEmpty(Name)) BaseReportObj.AddAttributes(_doc, xmlChild, "Name", Name);
            if (!string.IsNullOrEmpty(Code)) BaseReportObj.AddAttributes(_doc, xmlChild, "Code", Code);
            BaseReportObj.AddAttributes(_doc, xmlChild, "IsLoad", IsLoad.ToString());
            // A loaded child gets the empty section elements that ReportObj.AddToXml looks up, and
            // then its whole report is written into them. The Children element stays empty, since
            // AddToXml does not write the child's own children.
            if (IsLoad)
            {
                BaseReportObj.AddElement(_doc, xmlChild, "Models");
                BaseReportObj.AddElement(_doc, xmlChild, "Sources");
                BaseReportObj.AddElement(_doc, xmlChild, "SendingData");
                BaseReportObj.AddElement(_doc, xmlChild, "Styles");
                BaseReportObj.AddElement(_doc, xmlChild, "Properties");
                BaseReportObj.AddElement(_doc, xmlChild, "Period");
                BaseReportObj.AddElement(_doc, xmlChild, "Children");
                BaseReportObj.AddElement(_doc, xmlChild, "OrgMembers");
                ReportObj.AddToXml(_doc, xmlChild, _members);
            }
            else
            {
                // An unloaded child stores only the permission attributes, not its report content.
                BaseReportObj.AddAttributes(_doc, xmlChild, "PermissionOnEmptyComment", PermissionOnEmptyComment);
                BaseReportObj.AddAttributes(_doc, xmlChild, "PermissionOnEmptyCode", PermissionOnEmptyCode);
            }
        }
    }
}
