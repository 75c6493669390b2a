/*
 * Serialises acknowledgement tickets to and from XML and builds reply tickets for a received
 * Report or Template. ToXElement writes the ticket's own attributes, the SourceData wrapper, an
 * optional Period, the Data text, Transport and an optional CheckSum. Parse reads that shape back
 * and uses the SourceDataType attribute to choose whether the nested element is parsed as a
 * Template or a Report. Replay addresses a new ticket back to the sender of the item and embeds a
 * clone of it. The static Parse, Replay and ParseFromFile take turns on one class-wide lock, and
 * Tickets gathers parsed tickets into Send and Receive lists.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Converter.ExcelConvert;

namespace Converter.Data
{
    /// <summary>
    /// Acknowledgement receipt for a template or report, carrying a copy of the acknowledged item
    /// in SourceData.
    /// </summary>
    public class Ticket : BaseItemServiceData
    {
        private Guid _id;
        private DateTime _creationDate;
        private TicketTypeEnum _ticketType;
        /// <summary>
        /// Starts as File, so a new ticket and a parsed ticket whose Transport attribute is absent
        /// end up with the same value.
        /// </summary>
        private TransportEnum _transport = TransportEnum.File;
        private BaseItemData _sourceData;
        private String _data;
        private Period _period;
        private String _checkSum;

        /// <summary>
        /// Static, so all Ticket instances share this one lock. Monitor locks are reentrant, so
        /// ParseFromFile can call Parse while it already holds the lock without deadlocking.
        /// </summary>
        private static object __locker = new object();

        public Guid Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public DateTime CreationDate { get { return _creationDate; } set { _creationDate = value; RaisePropertyChanged("CreationDate"); } }
        /// <summary>
        /// TicketTypeText is also raised because its display text is computed from TicketType and
        /// would otherwise go stale in bindings.
        /// </summary>
        public TicketTypeEnum TicketType { get { return _ticketType; } set { _ticketType = value; RaisePropertyChanged("TicketType", "TicketTypeText"); } }
        /// <summary>
        /// Display text for the ticket type; any other value reads as undefined.
        /// </summary>
        public String TicketTypeText
        {
            get
            {
                if (TicketType == TicketTypeEnum.NotifyDataReceivedWithError)
                    return "Данные приняты с ошибкой";
                else if (TicketType == TicketTypeEnum.NotifyDataReceivedWithSuccess)
                    return "Данные приняты успешно";
                else if (TicketType == TicketTypeEnum.NotifyError)
                    return "Ошибка проверки отчета";
                else if (TicketType == TicketTypeEnum.NotifySuccess)
                    return "Отчет проверен успешно";
                else if (TicketType == TicketTypeEnum.ClosePeriod)
                    return "Отчетный период закрыт";
                else
                    return "Не определено";
            }
        }
        /// <summary>
        /// Matched by full type name, so subclasses of Template or Report count as UnKnown.
        /// </summary>
        public SourceDataTypeEnum SourceDataType
        {
            get
            {
                if (SourceData == null)
                    return SourceDataTypeEnum.None;
                Type type = SourceData.GetType();
                // Comparing FullName strings rather than Type objects also treats identically
                // named types from different loaded assemblies as a match.
                if (type.FullName == typeof(Template).FullName)
                    return SourceDataTypeEnum.Template;
                else if (type.FullName == typeof(Report).FullName)
                    return SourceDataTypeEnum.Report;
                else
                    return SourceDataTypeEnum.UnKnown;
            }
        }
        public bool IsTemplateSourceData { get { return SourceDataType == SourceDataTypeEnum.Template; } }
        public bool IsReportSourceData { get { return SourceDataType == SourceDataTypeEnum.Report; } }
        public BaseItemData SourceData { get { return _sourceData; } set { _sourceData = value; RaisePropertyChanged("SourceData"); } }
        public String Data { get { return _data; } set { _data = value; RaisePropertyChanged("Data"); } }
        /// <summary>
        /// HasPeriod is raised as well because it is derived from Period.
        /// </summary>
        public Period Period { get { return _period; } set { _period = value; RaisePropertyChanged("Period", "HasPeriod"); } }
        public bool HasPeriod { get { return Period != null; } }
        public TransportEnum Transport { get { return _transport; } set { _transport = value; RaisePropertyChanged("Transport"); } }
        /// <summary>
        /// Hides the base CheckSum with a string value; it is written as a CheckSum element, not
        /// through the base properties.
        /// </summary>
        public new String CheckSum
        {
            get { return _checkSum; }
            set
            {
                _checkSum = value;
                RaisePropertyChanged("CheckSum");
            }
        }

        public override XElement ToXElement()
        {
            XElement el = new XElement("Ticket");

            // Base-class properties are added to the element before the ticket's own attributes
            // and children.
            addPropertiesToXElement(el);

            el.Add
                (
                    new XAttribute("TicketType", TicketType.ToString())
                );
            el.Add
                (
                    new XAttribute("SourceDataType", SourceDataType.ToString())
                );
            el.Add
                (
                    new XAttribute("Id", Id)
                );
            // XAttribute formats a DateTime in the round-trip XML form, which DateTime.Parse in
            // Parse reads back.
            el.Add
                (
                    new XAttribute("CreationDate", CreationDate)
                );

            XElement xSourceData = new XElement("SourceData");
            if (SourceData != null)
            {
                XElement xData = null;
                // The switch uses the same SourceDataType value that was just written as an
                // attribute, so the nested element kind always agrees with that attribute.
                switch (SourceDataType)
                {
                    case SourceDataTypeEnum.Template:
                        xData = (SourceData as Template).ToXElement();
                        break;
                    case SourceDataTypeEnum.Report:
                        xData = (SourceData as Report).ToXElement();
                        break;
                }
                // A SourceData that is neither Template nor Report cannot be serialized and aborts
                // the whole ticket.
                if (xData == null)
                    throw new InvalidOperationException(String.Format("Can't execute ToXElement() method. SourceDataType={0}", SourceDataType.ToString()));
                xSourceData.Add(xData);
            }
            // The SourceData element is always written, empty when there is no source, because
            // Parse reads it unconditionally.
            el.Add(xSourceData);

            XElement xData1 = new XElement("Data");
            // A null Data is written as empty text. After a round trip through Parse it therefore
            // comes back as an empty string, not null.
            xData1.Value = Data ?? "";

            // The Period element is written before Data. Parse looks children up by name, so this
            // order does not affect reading.
            if (Period != null)
                el.Add(Period.ToXElement());
            el.Add(xData1);
            // The enum is written by its name, which is the form Enum.Parse in Parse accepts.
            el.Add(new XAttribute("Transport", Transport));

            // CheckSum is omitted when it is null or empty, so an empty checksum reads back as
            // null.
            if (!String.IsNullOrEmpty(CheckSum))
                el.Add(new XElement("CheckSum", CheckSum));
            return el;
        }

        /// <summary>
        /// Id, CreationDate, TicketType, SourceDataType and the SourceData element are required.
        /// Transport defaults to File when absent.
        /// </summary>
        public static Ticket Parse(XElement e)
        {
            lock (__locker)
            {
                Ticket tcr = new Ticket();
                // Base-class attributes are initialised from e before the ticket's own values are
                // read.
                tcr.InitXAttributes(e);

                // A missing Id attribute fails here with NullReferenceException, and a malformed
                // value fails with FormatException, so the whole ticket is rejected.
                tcr.Id = new Guid(e.Attribute("Id").Value);
                tcr.CreationDate = DateTime.Parse(e.Attribute("CreationDate").Value);

                // Enum.Parse accepts the names written by ToXElement and also numeric strings; any
                // other text throws ArgumentException.
                tcr.TicketType = (TicketTypeEnum)Enum.Parse(typeof(TicketTypeEnum), e.Attribute("TicketType").Value);
                SourceDataTypeEnum sourceDataType = (SourceDataTypeEnum)Enum.Parse(typeof(SourceDataTypeEnum), e.Attribute("SourceDataType").Value);
                XElement xSourceData = e.Element("SourceData");
                // An empty SourceData element or a type other than Template or Report leaves
                // SourceData null.
                if (xSourceData.Elements().Any())
                {
                    if (sourceDataType == SourceDataTypeEnum.Template)
                    {
                        // Only a child named Template is taken, so a SourceData element holding
                        // something else leaves SourceData null without an error.
                        XElement xTemplate = xSourceData.Element("Template");
                        if (xTemplate != null)
                            tcr.SourceData = Template.Parse(xTemplate);
                    }
                    else if (sourceDataType == SourceDataTypeEnum.Report)
                    {
                        XElement xReport = xSourceData.Element("Report");
                        if (xReport != null)
                            tcr.SourceData = Report.Parse(xReport);
                    }
                }
                // A missing Data element leaves Data null, while an empty one gives an empty
                // string.
                XElement xData = e.Element("Data");
                if (xData != null)
                    tcr.Data = xData.Value;
                if (e.Element("Period") != null)
                    tcr.Period = Period.Parse(e.Element("Period"));
                if (e.Element("CheckSum") != null)
                    tcr.CheckSum = e.Element("CheckSum").Value;
                // Transport is changed only when the attribute is present; otherwise the File
                // default from the field initialiser stands.
                if (e.Attribute("Transport") != null)
                    tcr.Transport = (TransportEnum)Enum.Parse(typeof(TransportEnum), e.Attribute("Transport").Value);

                return tcr;
            }
        }

        /// <summary>
        /// Builds a reply to a received item: sender and receiver names and ids are swapped, while
        /// CodeFrom and CodeTo are copied unswapped.
        /// </summary>
        public static Ticket Replay(BaseItemData data, TicketTypeEnum ticketType, String planeText)
        {
            lock (__locker)
            {
                // Only Report and Template are accepted, because those are the only kinds
                // ToXElement can serialise as SourceData.
                if (!(data is Report) && !(data is Template))
                    throw new InvalidOperationException(String.Format("data can be Report or Template. data is {0}",
                        data.ToString()));
                // Example: a report with IdFrom X and IdTo Y yields a ticket with IdFrom Y and
                // IdTo X. The ticket gets a fresh Guid and the local current time, and Period and
                // CheckSum are left unset. SourceData holds a clone, so later edits to data do not
                // change the ticket.
                Ticket ticket = new Ticket()
                                    {
                                        Id = Guid.NewGuid(),
                                        NameFrom = data.NameTo,
                                        IdFrom = data.IdTo,
                                        NameTo = data.NameFrom,
                                        CodeFrom = data.CodeFrom,
                                        CodeTo = data.CodeTo,
                                        IdTo = data.IdFrom,
                                        CreationDate = DateTime.Now,
                                        TicketType = ticketType,
                                        SourceData = data.Clone(),
                                        Data = planeText,
                                        Version = data.Version
                                    };
                return ticket;
            }
        }

        public static Ticket ParseFromFile(String fileName)
        {
            lock (__locker)
            {
                // Reads the whole file as text and parses it as one XML element, re-entering the
                // lock that Parse also takes.
                return Parse(XElement.Parse(Utils.ReadFile(fileName)));
            }
        }

        public override String FileExtention { get { return MTICKET_EXTENTION; } }

        /// <summary>
        /// Name example: created 2024-03-05 14:07:09 gives the prefix "Квитанция$20240305$140709$",
        /// then CodeFrom, "__", CodeTo, and the period year and interval name when an interval is
        /// set.
        /// </summary>
        public override String FileName
        {
            get
            {
                // Period.Year is appended directly after CodeTo with no separator, followed by an
                // underscore and the interval name. A Period without an Interval falls to the
                // second branch, which drops the year as well. The D2 specifiers pad single
                // digits, so hour 7 is written as 07.
                if (Period != null && Period.Interval != null)
                    return String.Format("Квитанция${0:D4}{1:D2}{2:D2}${3:D2}{4:D2}{5:D2}${6}__{7}{8}_{9}{10}",
                                         CreationDate.Year,
                                         CreationDate.Month,
                                         CreationDate.Day,
                                         CreationDate.Hour,
                                         CreationDate.Minute,
                                         CreationDate.Second,
                                         CodeFrom,
                                         CodeTo,
                                         Period.Year,
                                         Period.Interval.Name,
                                         FileExtention);
                else
                    return String.Format("Квитанция${0:D4}{1:D2}{2:D2}${3:D2}{4:D2}{5:D2}${6}__{7}{8}",
                                         CreationDate.Year,
                                         CreationDate.Month,
                                         CreationDate.Day,
                                         CreationDate.Hour,
                                         CreationDate.Minute,
                                         CreationDate.Second,
                                         CodeFrom,
                                         CodeTo,
                                         FileExtention);
            }
        }

        /// <summary>
        /// Period is shared with the copy rather than cloned; CheckSum is not copied.
        /// </summary>
        public override BaseItemData Clone()
        {
            // Id and CreationDate are kept, so the copy stands for the same ticket and gets the
            // same FileName. Replay, by contrast, assigns a new Guid.
            Ticket ticket = new Ticket()
            {
                Id = this.Id,
                NameFrom = this.NameFrom,
                IdFrom = this.IdFrom,
                NameTo = this.NameTo,
                IdTo = this.IdTo,
                CreationDate = this.CreationDate,
                TicketType = this.TicketType,
                SourceData = this.SourceData != null ? this.SourceData.Clone() : null,
                Data = this.Data,
                CodeFrom = this.CodeFrom,
                CodeTo = this.CodeTo,
                Period = this.Period,
                Version = this.Version,
                Transport = this.Transport
            };
            return ticket;
        }
    }

    public class Tickets : TBaseProperty<Ticket>
    {
        /// <summary>
        /// This lock is separate from Ticket's; while Tickets.Parse holds it, each Ticket.Parse
        /// call also takes the Ticket lock.
        /// </summary>
        private static object __locker = new object();

        public override string TagName { get { return "Tickets"; } }
        public Tickets() : base() { }

        public static Tickets Parse(XElement e)
        {
            lock (__locker)
            {
                Tickets tcrs = new Tickets();
                // A missing Send or Receive element adds nothing to that list. Tickets are added
                // in document order.
                XElement xSend = e.Element("Send");
                if (xSend != null)
                    foreach (XElement xEl in xSend.Elements("Ticket"))
                        tcrs.Send.Add(Ticket.Parse(xEl));
                XElement xReceive = e.Element("Receive");
                if (xReceive != null)
                    foreach (XElement xEl in xReceive.Elements("Ticket"))
                        tcrs.Receive.Add(Ticket.Parse(xEl));
                return tcrs;
            }
        }
    }
}
