/*
 * Holds one template record that raises change notices, and moves it between two XML layouts.
 * ToXElement and Parse write and read a flat Template element with attributes. ParseFromFile and
 * ParseFromXElement read a message layout with SendingData, Models and Properties children. Each
 * setter stores its field and raises a change notice, and the derived IsNoSendDate and
 * FgoCommonText are announced together with the property they depend on. IsFGO and IsSubjectRF
 * keep each other opposite once either changes, and Templates groups parsed records into Send and
 * Receive lists.
 */
using System;
using System.Xml.Linq;

namespace Converter.Data
{
    public class Template : BaseItemData
    {
        private Guid _id;
        private string _name;
        private string _revision;
        private string _fullName;
        private DateTime _sendDate;
        private FileData _fileData;
        protected bool _isFGO;
        protected bool _isSubjectRF;
        protected DateTime _startedAt;
        protected DateTime _creationDate;
        protected string _code;

        public Guid Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public string Revision { get { return _revision; } set { _revision = value; RaisePropertyChanged("Revision"); } }
        public string FullName { get { return _fullName; } set { _fullName = value; RaisePropertyChanged("FullName"); } }
        /// <summary>
        /// Also raises IsNoSendDate, because that flag is computed from SendDate and has no setter
        /// of its own.
        /// </summary>
        public DateTime SendDate { get { return _sendDate; } set { _sendDate = value; RaisePropertyChanged("SendDate", "IsNoSendDate"); } }
        /// <summary>
        /// DateTime.MinValue marks an absent send date; ParseFromXElement leaves it there when the
        /// Models element has no UploadDate.
        /// </summary>
        public bool IsNoSendDate { get { return SendDate == DateTime.MinValue; } }
        public FileData FileData { get { return _fileData; } set { _fileData = value; RaisePropertyChanged("FileData"); } }
        public bool IsFGO
        {
            get { return _isFGO; }
            set {
                // The equality guard ends the mutual recursion with IsSubjectRF: setting IsFGO to
                // true stores it, then sets IsSubjectRF to false, which already holds from
                // construction, so that setter returns at once.
                if (_isFGO == value) return;
                _isFGO = value;
                RaisePropertyChanged("IsFGO", "FgoCommonText");
                // Before any setter runs, both fields are false; after the first change they stay
                // opposite, and whichever of the pair is assigned last decides the final state.
                IsSubjectRF = !IsFGO;
            }
        }
        public bool IsSubjectRF
        {
            get { return _isSubjectRF; }
            set {
                if (_isSubjectRF == value) return;
                _isSubjectRF = value;
                RaisePropertyChanged("IsSubjectRF", "FgoCommonText");
                IsFGO = !IsSubjectRF;
            }
        }
        /// <summary>
        /// Derived from IsFGO alone; both flag setters announce it so bound views refresh.
        /// </summary>
        public string FgoCommonText { get { return IsFGO ? "ФГО" : "Субъект РФ"; } }
        public DateTime StartedAt { get { return _startedAt; } set { _startedAt = value; RaisePropertyChanged("StartedAt"); } }
        public DateTime CreationDate { get { return _creationDate; } set { _creationDate = value; RaisePropertyChanged("CreationDate"); } }
        public string Code { get { return _code; } set { _code = value; RaisePropertyChanged("Code"); } }

        /// <summary>
        /// Static lock shared by every call to CodeEquals, so comparisons run one at a time across
        /// threads.
        /// </summary>
        private static object __compareLocker = new object();
        /// <summary>
        /// Treats two codes as equal when they are identical or when one is the other plus the
        /// suffix "_2", in either order: "A1" and "A1_2" match, while "A1" and "A1_3", or "A1" and
        /// "A1__2", do not.
        /// </summary>
        public static bool CodeEquals(string code1, string code2)
        {
            lock (__compareLocker)
            {
                if (code1 == code2) return true;
                // A null or empty code skips the suffix check, so a null compared with an empty
                // string falls through and returns false below.
                if (!String.IsNullOrEmpty(code1) && !String.IsNullOrEmpty(code2))
                {
                    if (code1.Length == code2.Length) return code1 == code2;
                    else if (code1.Length > code2.Length)
                    {
                        // Only a two-character gap can hold the "_2" suffix, so any other length
                        // difference is rejected before Substring runs.
                        if (code1.Length - code2.Length != 2) return false;
                        return
                            code2 == code1.Substring(0, code2.Length) &&
                            code1.Substring(code2.Length, 2) == "_2";
                    }
                    else
                    {
                        if (code2.Length - code1.Length != 2) return false;
                        return
                            code1 == code2.Substring(0, code1.Length) &&
                            code2.Substring(code1.Length, 2) == "_2";
                    }
                }
                return code1 == code2;
            }
        }

        public override BaseItemData Clone()
        {
            // IsFGO is assigned before IsSubjectRF, so the source's IsSubjectRF value settles the
            // pair in the copy; FileData is copied through its own Clone when present and stays
            // null otherwise.
            return new Template()
            {
                FileData = this.FileData != null ? this.FileData.Clone() : null,
                FullName = FullName, Id = Id, IdFrom = IdFrom, IdTo = IdTo,
                Name = Name, NameFrom = NameFrom, NameTo = NameTo, Revision = Revision, SendDate = SendDate,
                IsFGO = IsFGO,
                IsSubjectRF = IsSubjectRF,
                StartedAt = StartedAt,
                CodeFrom = CodeFrom,
                CodeTo = CodeTo,
                Code = Code,
                CreationDate = CreationDate,
                Version = Version
            };
        }

        private static object __locker = new object();
        public override XElement ToXElement()
        {
            // Id is always written; Name, Revision and FullName are written only when not null, so
            // Parse leaves them null when they are absent.
            XElement el = new XElement("Template");
            el.Add
                (
                    new XAttribute("Id", Id)
                );
            addPropertiesToXElement(el);
            if (Name != null)
                el.Add
                    (
                        new XAttribute("Name", Name)
                    );
            if (Revision != null)
                el.Add
                    (
                        new XAttribute("Revision", Revision)
                    );
            if (FullName != null)
                el.Add
                    (
                        new XAttribute("FullName", FullName)
                    );
            el.Add(new XAttribute("SendDate", SendDate));
            el.Add(new XAttribute("IsFGO", IsFGO));
            el.Add(new XAttribute("IsSubjectRF", IsSubjectRF));
            el.Add(new XAttribute("StartedAt", StartedAt));
            // A null Code is written as an empty attribute, so after Parse the value comes back as
            // an empty string rather than null.
            el.Add(new XAttribute("Code", Code ?? ""));
            el.Add(new XAttribute("CreationDate", CreationDate));
            // Appended as a child element; Parse restores it only if that child is named FileData.
            if (FileData != null)
                el.Add(FileData.ToXElement());
            return el;
        }

        public static Template Parse(XElement e)
        {
            // __locker is shared with ParseFromFile and ParseFromXElement. A C# lock is re-entrant
            // on the same thread, so ParseFromFile can call ParseFromXElement while holding it.
            lock (__locker)
            {
                Template tpl = new Template();
                tpl.InitXAttributes(e);

                // Id and SendDate are required: a missing attribute makes .Value throw
                // NullReferenceException, and a malformed value makes the Guid constructor or
                // DateTime.Parse throw FormatException.
                tpl.Id = new Guid(e.Attribute("Id").Value);
                if (e.Attribute("Name") != null)
                    tpl.Name = e.Attribute("Name").Value;
                if (e.Attribute("Revision") != null)
                    tpl.Revision = e.Attribute("Revision").Value;
                if (e.Attribute("FullName") != null)
                    tpl.FullName = e.Attribute("FullName").Value;
                tpl.SendDate = DateTime.Parse(e.Attribute("SendDate").Value);
                // When both flags are present, IsSubjectRF is applied last and wins: IsFGO="true"
                // with IsSubjectRF="true" ends with IsFGO false and IsSubjectRF true.
                if (e.Attribute("IsFGO") != null)
                    tpl.IsFGO = Boolean.Parse(e.Attribute("IsFGO").Value);
                if (e.Attribute("IsSubjectRF") != null)
                    tpl.IsSubjectRF = Boolean.Parse(e.Attribute("IsSubjectRF").Value);
                if (e.Attribute("StartedAt") != null)
                    tpl.StartedAt = DateTime.Parse(e.Attribute("StartedAt").Value);

                if (e.Element("FileData") != null)
                    tpl.FileData = FileData.Parse(e.Element("FileData"));
                if (e.Attribute("Code") != null)
                    tpl.Code = e.Attribute("Code").Value;
                // When the attribute is missing, CreationDate keeps its default of
                // DateTime.MinValue.
                if (e.Attribute("CreationDate") != null)
                    tpl.CreationDate = DateTime.Parse(e.Attribute("CreationDate").Value);

                return tpl;
            }
        }

        public static Template ParseFromFile(String fileName)
        {
            lock (__locker)
            {
                // FileInfo.Length gives the file size in bytes, which ends up in
                // FileData.FileSize.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
                XElement xEl = XElement.Parse(Utils.ReadFile(fileName));
                return ParseFromXElement(xEl, fileName, fileInfo.Length);
            }
        }

        /// <summary>
        /// SendingData/Sender with Name and Id, and Models with GUID, must exist, or a
        /// NullReferenceException follows. Receiver and the other Models attributes are optional.
        /// Called directly, the defaults record an empty file name and a size of -1.
        /// </summary>
        public static Template ParseFromXElement(XElement e, String fileName = "", long fileSize = -1)
        {
            lock (__locker)
            {
                Template tpl = new Template();
                tpl.NameFrom = e.Element("SendingData").Element("Sender").Attribute("Name").Value;
                tpl.IdFrom = new Guid(e.Element("SendingData").Element("Sender").Attribute("Id").Value);

                if (e.Element("SendingData").Element("Receiver") != null)
                {
                    if (e.Element("SendingData").Element("Receiver").Attribute("Name") != null)
                        tpl.NameTo = e.Element("SendingData").Element("Receiver").Attribute("Name").Value;
                    if (e.Element("SendingData").Element("Receiver").Attribute("Id") != null)
                        tpl.IdTo = new Guid(e.Element("SendingData").Element("Receiver").Attribute("Id").Value);
                }
                // Here the record's Id comes from the Models GUID attribute, not from an Id
                // attribute as in Parse.
                tpl.Id = new Guid(e.Element("Models").Attribute("GUID").Value);
                if (e.Element("Models").Attribute("Name") != null)
                    tpl.Name = e.Element("Models").Attribute("Name").Value;
                if (e.Element("Models").Attribute("Revision") != null)
                    tpl.Revision = e.Element("Models").Attribute("Revision").Value;
                if (e.Element("Models").Attribute("FullName") != null)
                    tpl.FullName = e.Element("Models").Attribute("FullName").Value;
                if (e.Element("Models").Attribute("IsFGO") != null)
                    tpl.IsFGO = Boolean.Parse(e.Element("Models").Attribute("IsFGO").Value);
                if (e.Element("Models").Attribute("IsSubjectRF") != null)
                    tpl.IsSubjectRF = Boolean.Parse(e.Element("Models").Attribute("IsSubjectRF").Value);
                // UploadDate maps to SendDate; without it the explicit MinValue makes IsNoSendDate
                // true.
                tpl.SendDate = DateTime.MinValue;
                if (e.Element("Models").Attribute("UploadDate") != null)
                    tpl.SendDate = DateTime.Parse(e.Element("Models").Attribute("UploadDate").Value);
                if (e.Element("Models").Attribute("StartedAt") != null)
                    tpl.StartedAt = DateTime.Parse(e.Element("Models").Attribute("StartedAt").Value);

                if (e.Element("Models").Attribute("Code") != null)
                    tpl.Code = e.Element("Models").Attribute("Code").Value;
                
                // A FileData is always created here. Its checksum stays 0 unless
                // Properties/CheckSum exists, and UInt32.Parse throws on a non-numeric or
                // out-of-range value.
                tpl.FileData = new FileData()
                                   {
                                       FileName = fileName,
                                       FileSize = fileSize,
                                       FileCheckSum = 0
                                   };
                XElement xProp = e.Element("Properties");
                if (xProp != null)
                {
                    XElement xCheckSum = xProp.Element("CheckSum");
                    if (xCheckSum != null)
                        tpl.FileData.FileCheckSum = UInt32.Parse(xCheckSum.Value);
                }
                // CreationDate is not read from this layout, so it stays at DateTime.MinValue.
                return tpl;
            }
        }
    }

    public class Templates : TBaseProperty<Template>
    {
        /// <summary>
        /// Separate from Template's lock: Templates.Parse holds this one while each nested
        /// Template.Parse also takes Template's lock.
        /// </summary>
        private static object __locker = new object();

        public override string TagName
        {
            get { return "Templates"; }
        }

        public Templates() : base() { }

        /// <summary>
        /// Each Template child under Send or Receive is parsed with Template.Parse and appended in
        /// document order; a missing group leaves that list as the base constructor made it.
        /// </summary>
        public static Templates Parse(XElement e)
        {
            lock (__locker)
            {
                Templates tps = new Templates();
                XElement xSend = e.Element("Send");
                if (xSend != null)
                    foreach (XElement xEl in xSend.Elements("Template"))
                        tps.Send.Add(Template.Parse(xEl));
                XElement xReceive = e.Element("Receive");
                if (xReceive != null)
                    foreach (XElement xEl in xReceive.Elements("Template"))
                        tps.Receive.Add(Template.Parse(xEl));
                return tps;
            }
        }
    }
}
