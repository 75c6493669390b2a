/*
 * Describes a request document with an id, author, creation time, description, code and revision
 * templates, transport, year, interval, member code and member name, and each setter raises a
 * change notification. FileName composes the document's file name from the creation time, the
 * inherited CodeFrom and CodeTo, and MemberCode. ToXElement writes the document as one
 * PermissionOnEmptyRequest element. Parse rebuilds it from such an element and ParseFromFile from
 * a file, both under a private lock. Clone copies the document together with the inherited
 * addressing fields.
 */
using Converter.ExcelConvert;
using System;
using System.Xml.Linq;

namespace Converter.Data
{
    public class PermissionOnEmptyRequest : BaseItemServiceData
    {
        /// <summary>
        /// Private to this type, so it serialises only this class's Parse and ParseFromFile.
        /// ParseFromFile calls Parse while holding it, which the re-entrant lock permits.
        /// </summary>
        private static object __locker = new object();

        /// <summary>
        /// Id
        /// </summary>
        private Guid _id;
        /// <summary>
        /// Id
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
        /// Автор документа
        /// </summary>
        private string _author;

        /// <summary>
        /// Автор документа
        /// </summary>
        public string Author
        {
            get { return _author; }
            set
            {
                _author = value;
                RaisePropertyChanged("Author");
            }
        }

        /// <summary>
        /// Дата создания документа
        /// </summary>
        private DateTime _creationDate;

        /// <summary>
        /// Дата создания документа
        /// </summary>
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
        /// Описание документа
        /// </summary>
        private string _description;

        /// <summary>
        /// Описание документа
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Шаблон коротких
        /// </summary>
        private string _codeTemplate;

        /// <summary>
        /// Шаблон коротких
        /// </summary>
        public string CodeTemplate
        {
            get { return _codeTemplate; }
            set
            {
                _codeTemplate = value;
                RaisePropertyChanged("CodeTemplate");
            }
        }

        /// <summary>
        /// Шаблон ревизии
        /// </summary>
        private string _revisionTemplate;

        /// <summary>
        /// Шаблон ревизии
        /// </summary>
        public string RevisionTemplate
        {
            get { return _revisionTemplate; }
            set
            {
                _revisionTemplate = value;
                RaisePropertyChanged("RevisionTemplate");
            }
        }

        /// <summary>
        /// Средство доставки отчета
        /// </summary>
        private TransportEnum _transport;

        /// <summary>
        /// Средство доставки отчета
        /// </summary>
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
        /// Интервал запроса об отстутсвии данных
        /// </summary>
        private Interval _interval;

        /// <summary>
        /// Интервал запроса об отстутсвии данных
        /// </summary>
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
        /// Год, за который готовится отчет
        /// </summary>
        private int _year;

        /// <summary>
        /// Год, за который готовится отчет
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

        /// <summary>
        /// Id запрашиваемого отчетного периода
        /// </summary>
        private string _memberCode;

        /// <summary>
        /// Id запрашиваемого отчетного периода
        /// </summary>
        public string MemberCode
        {
            get { return _memberCode; }
            set
            {
                _memberCode = value;
                RaisePropertyChanged("MemberCode");
            }
        }
        /// <summary>
        /// Id запрашиваемого отчетного периода
        /// </summary>
        private string _memberName;

        /// <summary>
        /// Id запрашиваемого отчетного периода
        /// </summary>
        public string MemberName
        {
            get { return _memberName; }
            set
            {
                _memberName = value;
                RaisePropertyChanged("MemberName");
            }
        }

        /// <summary>
        /// Имя файла запроса
        /// </summary>
        public override string FileName
        {
            get 
            {
                // Date parts are padded: {0:#0000} gives at least four year digits and each other
                // part two, so month 3 becomes 03 and a time of 9:05:00 becomes 090500. Codes A
                // and B with member code M then end the name with "$A__B__M", followed directly by
                // the extension.
                return string.Format("ЗапросНаОтсутствиеОтчета${0:#0000}{1:00}{2:00}${3:00}{4:00}{5:00}${6}__{7}__{8}{9}",
                    CreationDate.Year,
                    CreationDate.Month,
                    CreationDate.Day,
                    CreationDate.Hour,
                    CreationDate.Minute,
                    CreationDate.Second,
                    CodeFrom,
                    CodeTo,
                    MemberCode,
                    FileExtention);
            }
        }

        /// <summary>
        /// Расширение документа
        /// </summary>
        public override string FileExtention
        {
            // FileName appends this value with no separator added, so the constant supplies
            // whatever separator precedes the extension.
            get { return MREQUEST_ON_EMPTY_EXTENTION; }
        }

        /// <summary>
        /// Возвращает xml запись
        /// </summary>
        /// <returns></returns>
        public override XElement ToXElement()
        {
            XElement rootElement = new XElement("PermissionOnEmptyRequest");
            // Id is written first. addPropertiesToXElement then adds the inherited attributes,
            // which Parse reads back through InitXAttributes.
            rootElement.Add(new XAttribute("Id", Id.ToString()));
            addPropertiesToXElement(rootElement);
            // Null strings become empty attributes, so after Parse they are empty strings rather
            // than null.
            rootElement.Add(new XAttribute("Author", Author ?? ""));
            // XAttribute formats a DateTime with XmlConvert's ISO 8601 form, which DateTime.Parse
            // in Parse accepts.
            rootElement.Add(new XAttribute("CreationDate", CreationDate));
            rootElement.Add(new XAttribute("Description", Description ?? ""));
            // The enum is stored by its member name and restored with Enum.Parse.
            rootElement.Add(new XAttribute("Transport", Transport));
            rootElement.Add(new XAttribute("Year", Year));
            rootElement.Add(new XAttribute("CodeTemplate", CodeTemplate ?? ""));
            rootElement.Add(new XAttribute("RevisionTemplate", RevisionTemplate ?? ""));            
            rootElement.Add(new XAttribute("MemberCode", MemberCode ?? ""));
            rootElement.Add(new XAttribute("MemberName", MemberName ?? ""));

            // The Interval is nested as a child element only when set. Parse leaves Interval null
            // when no Interval element is present.
            if (Interval != null) rootElement.Add(Interval.ToXElement());
            return rootElement;
        }

        /// <summary>
        /// Парсит xml запись
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static PermissionOnEmptyRequest Parse(XElement e)
        {
            lock (__locker)
            {
                PermissionOnEmptyRequest doc = new PermissionOnEmptyRequest();
                // Inherited attributes are read through the base class before this type's own
                // attributes.
                doc.InitXAttributes(e);

                // Id, CreationDate and Year are required: reading Value from a missing attribute
                // throws, as does malformed Guid, date or integer text.
                doc.Id = new Guid(e.Attribute("Id").Value);
                if (e.Attribute("Author") != null) doc.Author = e.Attribute("Author").Value;
                doc.CreationDate = DateTime.Parse(e.Attribute("CreationDate").Value);
                if (e.Attribute("Description") != null) doc.Description = e.Attribute("Description").Value;
                doc.Year = int.Parse(e.Attribute("Year").Value);
                // Transport defaults to File when the attribute is absent. An unknown name makes
                // Enum.Parse throw ArgumentException.
                doc.Transport = TransportEnum.File;
                if (e.Attribute("Transport") != null) doc.Transport = (TransportEnum)Enum.Parse(typeof(TransportEnum), e.Attribute("Transport").Value);
                if (e.Attribute("CodeTemplate") != null) doc.CodeTemplate = e.Attribute("CodeTemplate").Value;
                if (e.Attribute("RevisionTemplate") != null) doc.RevisionTemplate = e.Attribute("RevisionTemplate").Value;                
                if (e.Attribute("MemberCode") != null) doc.MemberCode = e.Attribute("MemberCode").Value;
                if (e.Attribute("MemberName") != null) doc.MemberName = e.Attribute("MemberName").Value;
                XElement intervalElement = e.Element("Interval");
                // Interval.Parse receives only the first child element named Interval.
                if (intervalElement != null) doc.Interval = Interval.Parse(intervalElement);

                return doc;
            }
        }

        /// <summary>
        /// Парсит xml запись
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static PermissionOnEmptyRequest ParseFromFile(string fileName)
        {
            lock (__locker)
            {
                // The file's root element is handed to Parse without checking its name, so its
                // attributes and Interval child are read as the request.
                var s = Utils.ReadFile(fileName);
                XElement rootElement = XElement.Parse(s);
                PermissionOnEmptyRequest doc = PermissionOnEmptyRequest.Parse(rootElement);
                return doc;
            }
        }

        /// <summary>
        /// Клонирует запись
        /// </summary>
        /// <returns></returns>
        public override BaseItemData Clone()
        {
            // Copies this type's properties plus the inherited IdFrom, IdTo, NameFrom, NameTo,
            // CodeFrom, CodeTo and Version.
            PermissionOnEmptyRequest request = new PermissionOnEmptyRequest();
            request.Author = this.Author;
            request.CreationDate = this.CreationDate;
            request.Description = this.Description;
            // The clone keeps the same Guid as the source, so both carry one identity.
            request.Id = this.Id;
            request.IdFrom = this.IdFrom;
            request.IdTo = this.IdTo;
            request.NameFrom = this.NameFrom;
            request.NameTo = this.NameTo;
            request.Transport = this.Transport;
            request.Year = this.Year;
            // Interval is replaced by the result of Interval.Clone, and a null Interval stays
            // null.
            request.Interval = this.Interval == null ? null : this.Interval.Clone();            
            request.CodeFrom = this.CodeFrom;
            request.CodeTo = this.CodeTo;            
            request.CodeTemplate = this.CodeTemplate;
            request.RevisionTemplate = this.RevisionTemplate;
            request.Version = this.Version;            
            request.MemberCode = this.MemberCode;
            request.MemberName = this.MemberName;
            return request;
        }
    }
}
