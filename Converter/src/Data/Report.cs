/*
 * Holds one report's metadata (period, year, status, template id, error text and organization
 * members) on top of the Template base, and every setter here calls RaisePropertyChanged.
 * ToXElement extends the base element and renames it "Report", and Parse reads that stored form
 * back. ParseFromFile instead reads a report file laid out in SendingData, Models, Properties,
 * Period and OrgMembers sections. Both parsers build a fresh Report inside one static lock, so
 * only one thread at a time parses a Report through them.
 */
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using Converter.ExcelConvert;
using Converter;
using System.Collections.ObjectModel;
using System.IO;

namespace Converter.Data
{
    public class Report : Template
    {
        /// <summary>
        /// Static, so one lock covers every Report parse call; Reports and Script each have their
        /// own lock, so this does not serialise their parsing.
        /// </summary>
        private static object __locker = new object();

        public Report()
        {
        }

        private Period _period;
        /// <summary>
        /// Each setter below assigns without comparing and then calls RaisePropertyChanged with the
        /// property name as a literal, so a notification goes out even when the value is unchanged.
        /// </summary>
        public Period Period
        {
            get => _period;
            set
            {
                _period = value;
                RaisePropertyChanged("Period");

            }
        }

        private int _year;
        public int Year
        {
            get => _year;
            set
            {
                _year = value;
                RaisePropertyChanged("Year");
            }
        }

        private DateTime _storeDate;
        public DateTime StoreDate
        {
            get => _storeDate;
            set
            {
                _storeDate = value;
                this.RaisePropertyChanged("StoreDate");
            }
        }

        private ReportStatusEnum _reportStatus;
        public ReportStatusEnum ReportStatus
        {
            get => _reportStatus;
            set
            {
                _reportStatus = value;
                this.RaisePropertyChanged("ReportStatus");
            }
        }

        private Guid _idTemplate;
        public Guid IdTemplate
        {
            get => _idTemplate;
            set
            {
                _idTemplate = value;
                RaisePropertyChanged("IdTemplate");
            }
        }

        private string _errorDescription;
        public string ErrorDescription
        {
            get => _errorDescription;
            set
            {
                _errorDescription = value;
                this.RaisePropertyChanged("ErrorDescription");
            }
        }

        /// <summary>
        /// Stays null unless ParseFromFile finds an OrgMembers element or a caller assigns it.
        /// </summary>
        private ObservableCollection<OrgMember> _orgMembers;
        public ObservableCollection<OrgMember> OrgMembers
        {
            get => _orgMembers;
            set
            {
                _orgMembers = value;
                this.RaisePropertyChanged("OrgMembers");
            }
        }

        /// <summary>
        /// Starts from the base element, so whatever the base writes is kept and only the name
        /// becomes "Report". ReportStatus is written as the enum's name, which Parse turns back
        /// into the value through Enum.Parse.
        /// </summary>
        public override System.Xml.Linq.XElement ToXElement()
        {
            XElement ret = base.ToXElement();
            ret.Name = "Report";
            ret.Add(new XAttribute("Year", this.Year));
            ret.Add(new XAttribute("IdTemplate", this.IdTemplate));
            // XAttribute rejects a null value, so a null ErrorDescription is written as an empty
            // string and comes back from Parse as "" rather than null.
            ret.Add(new XAttribute("ErrorDescription", this.ErrorDescription ?? ""));
            ret.Add(new XAttribute("ReportStatus", this.ReportStatus));
            // Period is a child element rather than an attribute and is left out when null, in
            // which case Parse leaves Period null too.
            if (Period != null)
                ret.Add(Period.ToXElement());

            return ret;
        }

        /// <summary>
        /// FileData is copied through its own Clone, so FileData must not be null here or the call
        /// throws NullReferenceException. Period is assigned, not cloned, so both reports hold the
        /// same Period object.
        /// </summary>
        public override BaseItemData Clone()
        {
            return new Report(){
                FileData = this.FileData.Clone(),
                FullName = this.FullName,
                Id = this.Id,
                IdFrom = this.IdFrom,
                IdTo = this.IdTo,
                Name = this.Name,
                NameFrom = this.NameFrom,
                NameTo = this.NameTo,
                Revision = this.Revision,
                SendDate = this.SendDate,
                IsFGO = this.IsFGO,
                IsSubjectRF = this.IsSubjectRF,
                Period = this.Period,
                Year = this.Year,
                ReportStatus = this.ReportStatus,
                CodeFrom = this.CodeFrom,
                CodeTo = this.CodeTo,
                Code = this.Code,
                IdTemplate = this.IdTemplate,
                CreationDate = this.CreationDate,
                ErrorDescription = this.ErrorDescription,
                Version = this.Version,
                StoreDate = this.StoreDate};

        }

        /// <summary>
        /// Id and SendDate are required: reading .Value of a missing attribute throws
        /// NullReferenceException, and the Guid and DateTime parsers throw on malformed text. Every
        /// other attribute is checked first and leaves the property as it was when absent.
        /// </summary>
        new public static Report Parse(XElement e)
        {
            lock (__locker)
            {
                Report item = new Report();
                // InitXAttributes runs before the explicit reads below, so wherever both set the
                // same property the value read below wins.
                item.InitXAttributes(e);
                item.Id = new Guid(e.Attribute("Id").Value);
                if (e.Attribute("Name") != null)
                    item.Name = e.Attribute("Name").Value;
                if (e.Attribute("Revision") != null)
                    item.Revision = e.Attribute("Revision").Value;
                if (e.Attribute("FullName") != null)
                    item.FullName = e.Attribute("FullName").Value;
                if (e.Attribute("Year") != null)
                    item.Year = int.Parse(e.Attribute("Year").Value);
                if (e.Attribute("CodeFrom") != null)
                    item.CodeFrom = e.Attribute("CodeFrom").Value;
                if (e.Attribute("CodeTo") != null)
                    item.CodeTo = e.Attribute("CodeTo").Value;
                // ReportStatus is reset to Unknown first, so an element with no ReportStatus
                // attribute ends as Unknown. Enum.Parse here is case-sensitive and throws
                // ArgumentException for a name not in ReportStatusEnum; numeric text is also
                // accepted.
                item.ReportStatus = ReportStatusEnum.Unknown;
                if (e.Attribute("ReportStatus") != null)
                    item.ReportStatus = (ReportStatusEnum)Enum.Parse(typeof(ReportStatusEnum), e.Attribute("ReportStatus").Value);
                item.SendDate = DateTime.Parse(e.Attribute("SendDate").Value);
                if (e.Attribute("IsFGO") != null)
                    item.IsFGO = bool.Parse(e.Attribute("IsFGO").Value);
                if (e.Attribute("IsSubjectRF") != null)
                    item.IsSubjectRF = bool.Parse(e.Attribute("IsSubjectRF").Value);
                // FileData and Period are nested elements handled by their own Parse methods. When
                // FileData is absent it is left untouched, and when Period is absent it stays
                // null.
                if (e.Element("FileData") != null)
                    item.FileData = FileData.Parse(e.Element("FileData"));

                XElement xe = e.Element("Period");
                if (xe != null)
                    item.Period = Period.Parse(xe);
                if (e.Attribute("Code") != null)
                    item.Code = e.Attribute("Code").Value;
                if (e.Attribute("IdTemplate") != null)
                    item.IdTemplate = new Guid(e.Attribute("IdTemplate").Value);
                if (e.Attribute("CreationDate") != null)
                    item.CreationDate = DateTime.Parse(e.Attribute("CreationDate").Value);
                if (e.Attribute("ErrorDescription") != null)
                    item.ErrorDescription = e.Attribute("ErrorDescription").Value;
                return item;
            }
        }

        /// <summary>
        /// Reads a report file rather than a stored Report element. SendingData/Sender must carry
        /// Name and Id, and Models must carry GUID, Name, Revision and FullName; if any is missing,
        /// the chained Element/Attribute calls end in a NullReferenceException.
        /// </summary>
        new public static Report ParseFromFile(string fileName)
        {
            lock (__locker)
            {
                FileInfo info = new FileInfo(fileName);
                XElement toRootElement = XElement.Parse(Utils.ReadFile(fileName));
                Report result = new Report();
                result.NameFrom = toRootElement.Element("SendingData").Element("Sender").Attribute("Name").Value;
                result.IdFrom = new Guid(toRootElement.Element("SendingData").Element("Sender").Attribute("Id").Value);

                if (toRootElement.Element("SendingData").Element("Sender").Attribute("Code") != null)
                    result.CodeFrom = toRootElement.Element("SendingData").Element("Sender").Attribute("Code").Value;


                // Receiver is optional as a whole, and each of its attributes is checked on its
                // own, so a receiver with only a Name leaves IdTo and CodeTo unset.
                if (toRootElement.Element("SendingData").Element("Receiver") != null)
                {
                    if (toRootElement.Element("SendingData").Element("Receiver").Attribute("Name") != null)
                        result.NameTo = toRootElement.Element("SendingData").Element("Receiver").Attribute("Name").Value;
                    if (toRootElement.Element("SendingData").Element("Receiver").Attribute("Id") != null)
                        result.IdTo = new Guid(toRootElement.Element("SendingData").Element("Receiver").Attribute("Id").Value);
                    if (toRootElement.Element("SendingData").Element("Receiver").Attribute("Code") != null)
                        result.CodeTo = toRootElement.Element("SendingData").Element("Receiver").Attribute("Code").Value;
                }

                result.Id = new Guid(toRootElement.Element("Models").Attribute("GUID").Value);
                result.Name = toRootElement.Element("Models").Attribute("Name").Value;
                result.Revision = toRootElement.Element("Models").Attribute("Revision").Value;

                result.FullName = toRootElement.Element("Models").Attribute("FullName").Value;

                // Both dates are set to DateTime.MinValue before their optional attributes are
                // read, so MinValue means the file had no such date. SendDate is taken from the
                // UploadDate attribute.
                result.StoreDate = DateTime.MinValue;
                if (toRootElement.Element("Models").Attribute("StoreDate") != null)
                    result.StoreDate = DateTime.Parse(toRootElement.Element("Models").Attribute("StoreDate").Value);

                result.SendDate = DateTime.MinValue;
                if (toRootElement.Element("Models").Attribute("UploadDate") != null)
                    result.SendDate = DateTime.Parse(toRootElement.Element("Models").Attribute("UploadDate").Value);
                if (toRootElement.Element("Models").Attribute("IsFGO") != null)
                    result.IsFGO = bool.Parse(toRootElement.Element("Models").Attribute("IsFGO").Value);

                if (toRootElement.Element("Models").Attribute("IsSubjectRF") != null)
                    result.IsSubjectRF = bool.Parse(toRootElement.Element("Models").Attribute("IsSubjectRF").Value);

                if (toRootElement.Element("Models").Attribute("Code") != null)
                    result.Code = toRootElement.Element("Models").Attribute("Code").Value;

                if (toRootElement.Element("Models").Attribute("IdTemplate") != null)
                    result.IdTemplate = new Guid(toRootElement.Element("Models").Attribute("IdTemplate").Value);

                if (toRootElement.Element("Models").Attribute("StartedAt") != null)
                    result.StartedAt = DateTime.Parse(toRootElement.Element("Models").Attribute("StartedAt").Value);

                // Read after IdTemplate, so when a file has both attributes the GUID_Template
                // value is the one kept.
                if (toRootElement.Element("Models").Attribute("GUID_Template") != null)
                    result.IdTemplate = new Guid(toRootElement.Element("Models").Attribute("GUID_Template").Value);


                // FileData is built from the file itself: its path, its length in bytes from
                // FileInfo, and a checksum of 0 that is replaced only when Properties holds a
                // CheckSum element.
                result.FileData = new FileData();
                result.FileData.FileName = fileName;
                result.FileData.FileSize = info.Length;
                result.FileData.FileCheckSum = 0;
                result.ReportStatus = ReportStatusEnum.Unknown;

                // Year and CheckSum are read as element text, not attributes. uint.Parse throws on
                // negative or non-numeric checksum text.
                XElement xe = toRootElement.Element("Properties");
                if (xe != null)
                {
                    XElement y = xe.Element("Year");
                    if (y != null)
                        result.Year = int.Parse(y.Value);
                    XElement cs = xe.Element("CheckSum");
                    if (cs != null)
                        result.FileData.FileCheckSum = uint.Parse(cs.Value);
                }

                XElement period = toRootElement.Element("Period");
                if (period != null)
                    result.Period = Period.Parse(period);

                // The collection is created only when an OrgMembers element exists, so it stays
                // null otherwise, while an empty section gives an empty collection. Each parsed
                // member is cloned before it is added.
                if (toRootElement.Element("OrgMembers") != null)
                {
                    result.OrgMembers = new ObservableCollection<OrgMember>();
                    IEnumerable<OrgMember> g = OrgMember.Parse(toRootElement.Element("OrgMembers").Elements("OrgMember"));
                    foreach(OrgMember gg in g)
                        result.OrgMembers.Add(gg.Clone());
                }
                

                return result;
            }
        }

    }
}
