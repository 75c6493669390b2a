/*
 * Holds a report password request and moves it to and from XML. ToXElement writes the shared base
 * attributes through addPropertiesToXElement, then its own attributes and the optional Cell and
 * Interval children. Parse and ParseFromFile rebuild an instance from such an element. Every
 * setter raises a change notification under its own property name, so bound views follow edits.
 * Clone gives an independent copy to edit, while FileName and FileExtention give the name the
 * request is stored under.
 */
using System;
using System.Xml.Linq;
using Converter.ExcelConvert;
using Shared.Utils;

namespace Converter.Data
{
    /// <summary>
    /// Request for a report password, serialised as a PwdRequest element with attributes and
    /// optional Cell and Interval children.
    /// </summary>
    public class PwdRequest : BaseItemServiceData
    {
        /// <summary>
        /// Parse and ParseFromFile both take this lock. ParseFromFile takes it and then Parse takes
        /// it again on the same thread, which a C# lock allows because the monitor is reentrant.
        /// PwdResponse declares its own lock, so request parsing and response parsing do not wait
        /// on each other.
        /// </summary>
        private static object __locker = new object();

        #region Свойства
        /// <summary>
        /// Id запроса
        /// </summary>
        private Guid _id;
        /// <summary>
        /// Written as the Id attribute in the default Guid text form, and read back with new Guid.
        /// PwdResponse.CreateFromRequest copies it into the answer's IdRequest, which is how an
        /// answer points back to its request.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// Автор
        /// </summary>
        private String _author;
        public String Author
        {
            get { return _author; }
            set
            {
                _author = value;
                RaisePropertyChanged("Author");
            }
        }

        /// <summary>
        /// Дата и время создания
        /// </summary>
        private DateTime _creationDate;
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set
            {
                _creationDate = value;
                RaisePropertyChanged("CreationDate");
            }
        }


        /// <summary>
        /// Примечание
        /// </summary>
        private String _description;
        public String Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// идентификатор шаблона отчета
        /// </summary>
        private Guid _idTemplate;
        /// <summary>
        /// Unlike the text fields, this id has no fallback on read, so a file without an IdTemplate
        /// attribute fails to parse.
        /// </summary>
        public Guid IdTemplate
        {
            get { return _idTemplate; }
            set
            {
                _idTemplate = value;
                RaisePropertyChanged("IdTemplate");
            }
        }

        /// <summary>
        /// Код шаблона
        /// </summary>
        private String _codeTemplate;
        public String CodeTemplate
        {
            get { return _codeTemplate; }
            set
            {
                _codeTemplate = value;
                RaisePropertyChanged("CodeTemplate");
            }
        }
        /// <summary>
        /// идентификатор отчета
        /// </summary>
        private Guid _idReport;
        /// <summary>
        /// Like IdTemplate, this id is required on read, and a missing IdReport attribute makes
        /// Parse throw.
        /// </summary>
        public Guid IdReport
        {
            get { return _idReport; }
            set
            {
                _idReport = value;
                RaisePropertyChanged("IdReport");
            }
        }
        /// <summary>
        /// Ячейка
        /// </summary>
        private Cell _cell;
        public Cell Cell
        {
            get { return _cell; }
            set
            {
                _cell = value;
                RaisePropertyChanged("Cell");
            }
        }
        /// <summary>
        /// Транспорт
        /// </summary>
        private TransportEnum _transport;
        public TransportEnum Transport
        {
            get { return _transport; }
            set
            {
                _transport = value;
                RaisePropertyChanged("Transport");
            }
        }
        /// <summary>
        /// Имя отчета
        /// </summary>
        private String _reportName;
        public String ReportName
        {
            get { return _reportName; }
            set
            {
                _reportName = value;
                RaisePropertyChanged("ReportName");
            }
        }
        /// <summary>
        /// Интервал
        /// </summary>
        private Interval _interval;
        public Interval Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                RaisePropertyChanged("Interval");
            }
        }
        /// <summary>
        /// год
        /// </summary>
        private int _year;
        /// <summary>
        /// Written as integer text, so 2024 becomes "2024", and read back with int.Parse.
        /// </summary>
        public int Year
        {
            get { return _year; }
            set
            {
                _year = value;
                RaisePropertyChanged("Year");
            }
        }


        #endregion

        #region Методы

        /// <summary>
        /// Nulls are written as empty strings, so a null string read back comes out as an empty
        /// one.
        /// </summary>
        public override System.Xml.Linq.XElement ToXElement()
        {
            // The element name tells a request from a response. PwdResponse calls this method and
            // then renames the result.
            XElement res = new XElement("PwdRequest");
            res.Add(new XAttribute("Id", Id.ToString()));
            // The base attributes go in before the request's own attributes. The names the base
            // writes must not repeat any name added below, because XElement.Add throws on a
            // duplicate attribute.
            addPropertiesToXElement(res);
            res.Add(new XAttribute("Author", Author ?? ""));
            // The date is written in the XML format and read back by DateTime.Parse.
            res.Add(new XAttribute("CreationDate", CreationDate));
            res.Add(new XAttribute("Description", Description ?? ""));
            res.Add(new XAttribute("IdTemplate", IdTemplate.ToString()));
            res.Add(new XAttribute("IdReport", IdReport.ToString()));
            // The enum is written by its name, for example File. That is the form Enum.Parse in
            // Parse reads back.
            res.Add(new XAttribute("Transport", Transport));
            res.Add(new XAttribute("Year", Year));
            res.Add(new XAttribute("ReportName", ReportName ?? ""));
            
            res.Add(new XAttribute("CodeTemplate", CodeTemplate ?? ""));
            
            // Cell and Interval are written only when set, and Parse accepts their absence.
            if (Cell != null)
                res.Add(Cell.ToXElement());
            if (Interval != null)
                res.Add(Interval.ToXElement());
            return res;
        }


        /// <summary>
        /// Id, CreationDate, IdTemplate, IdReport and Year are required and throw when absent or
        /// malformed.
        /// </summary>
        public static PwdRequest Parse(XElement e)
        {
            lock (__locker)
            {
                PwdRequest res = new PwdRequest();

                // This runs before the explicit reads below. A property set both here and below
                // ends with the value read below.
                res.InitXAttributes(e);


                res.Id = new Guid(e.Attribute("Id").Value);
                if (e.Attribute("Author") != null)
                    res.Author = e.Attribute("Author").Value;
                res.CreationDate = DateTime.Parse(e.Attribute("CreationDate").Value);
                if (e.Attribute("Description") != null)
                    res.Description = e.Attribute("Description").Value;
                res.IdTemplate = new Guid(e.Attribute("IdTemplate").Value);

                res.IdReport = new Guid(e.Attribute("IdReport").Value);

                res.Year = int.Parse(e.Attribute("Year").Value);


                // Transport defaults to File when the attribute is absent.
                res.Transport = TransportEnum.File;
                if (e.Attribute("Transport") != null)
                    res.Transport = (TransportEnum)Enum.Parse(typeof(TransportEnum), e.Attribute("Transport").Value);
                // ReportName stays null, not empty, when the attribute is absent.
                res.ReportName = null;
                if (e.Attribute("ReportName") != null)
                    res.ReportName = e.Attribute("ReportName").Value;

                if (e.Attribute("CodeTemplate") != null)
                    res.CodeTemplate = e.Attribute("CodeTemplate").Value;

                // Element returns only the first child named Cell, so any further Cell children
                // are ignored.
                var eCell = e.Element("Cell");
                if (eCell != null)
                    res.Cell = Cell.Parse(eCell);

                var eInterval = e.Element("Interval");
                if (eInterval != null)
                    res.Interval = Interval.Parse(eInterval);

                return res;
            }
        }

        public static PwdRequest ParseFromFile(string fileName)
        {
            lock (__locker)
            {
                // Utils.ReadFile supplies the text, and XElement.Parse throws on malformed XML
                // before Parse is reached. Parse looks up attributes and children by name and does
                // not check the root element's own name.
                return Parse(XElement.Parse(Utils.ReadFile(fileName)));
            }
        }
        #endregion

        #region Переопределения

        #region IExcelServiceData Members

        public override string FileExtention
        {
            get { return BaseItemServiceData.MREQUEST_EXTENTION; }
        }

        public override string FileName
        {
            get
            {
                // Example: created 2024-03-05 09:07:02 gives Запрос$20240305$090702$ followed by
                // CodeFrom, "__", CodeTo and the extension.
                return string.Format("Запрос${0:D4}{1:D2}{2:D2}${3:D2}{4:D2}{5:D2}${6}__{7}{8}",
                    CreationDate.Year, CreationDate.Month, CreationDate.Day,
                    CreationDate.Hour, CreationDate.Minute, CreationDate.Second,
                    this.CodeFrom, this.CodeTo, FileExtention);
            }
        }

        #endregion

        /// <summary>
        /// Copies field by field through the setters. A property added to the class must also be
        /// added here, or the copy keeps that property's default value.
        /// </summary>
        public override BaseItemData Clone()
        {
            var res = new PwdRequest();
            res.Author = Author;
            res.CreationDate = CreationDate;
            res.Description = Description;
            res.Id = Id;
            res.IdFrom = IdFrom;
            res.IdReport = IdReport;
            res.IdTemplate = IdTemplate;
            res.IdTo = IdTo;
            res.NameFrom = NameFrom;
            res.NameTo = NameTo;

            // Cell and Interval are cloned, so the copy shares neither; a null Cell or Interval
            // stays null.
            res.Cell = Cell != null ? Cell.Clone() : null;
            res.Transport = Transport;
            res.ReportName = ReportName;
            res.Year = Year;
            // Interval gets the same null-guarded clone as Cell, so Clone works on requests that
            // carry neither child.
            res.Interval = Interval != null ? Interval.Clone() : null;

            res.CodeFrom = CodeFrom;
            res.CodeTo = CodeTo;
            res.CodeTemplate = CodeTemplate;

            res.Version = Version;

            return res;
        }
        #endregion
    }
}
