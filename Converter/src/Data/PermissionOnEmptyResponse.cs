/*
 * Represents the reply to a PermissionOnEmptyRequest: it inherits the request's sender, recipient,
 * template and interval data and adds the Id of the request it answers plus a Kod value.
 * CreateFromRequest builds a reply by swapping the request's from and to fields, ToXElement writes
 * the reply as XML, and Parse or ParseFromFile read that XML back. Clone copies every property it
 * lists, so a copy keeps the same Id. FileName builds the exchange file name from the creation
 * time, the two codes and MemberCode.
 */
using System;
using Shared.Utils;
using System.Xml.Linq;

namespace Converter.Data
{
    public class PermissionOnEmptyResponse : PermissionOnEmptyRequest
    {
        private static object __locker = new object();

        #region Свойства
        /// <summary>
        /// Id PermissionOnEmptyRequest
        /// </summary>
        private Guid _idPermissionOnEmptyRequest = new Guid();
        /// <summary>
        /// Holds the Id of the request this reply answers; CreateFromRequest fills it from req.Id,
        /// and ToXElement writes it as an attribute of the same name.
        /// </summary>
        public Guid IdPermissionOnEmptyRequest
        {
            get { return _idPermissionOnEmptyRequest; }
            set
            {
                _idPermissionOnEmptyRequest = value;
                RaisePropertyChanged("IdPermissionOnEmptyRequest");
            }
        }
        /// <summary>
        /// Код
        /// </summary>
        private String _kod;
        public String Kod
        {
            get { return _kod; }
            set
            {
                _kod = value;
                // Raises a change notice for IsEmptyKod as well, because that property is computed
                // from Kod and has no setter of its own.
                RaisePropertyChanged("Kod", "IsEmptyKod");
            }
        }

        public Boolean IsEmptyKod
        {
            get { return string.IsNullOrEmpty(Kod); }
        }
        #endregion

        #region Методы

        public override System.Xml.Linq.XElement ToXElement()
        {
            XElement res = base.ToXElement();

            // Renaming lets the reply reuse the inherited serialization while carrying its own tag
            // name. A null Kod is written as an empty attribute, which Parse reads back as an
            // empty string, so IsEmptyKod stays true after a round trip.
            res.Name = "PermissionOnEmptyResponse";
            res.Add(new XAttribute("IdPermissionOnEmptyRequest", IdPermissionOnEmptyRequest.ToString()));
            res.Add(new XAttribute("Kod", Kod ?? ""));

            return res;
        }
        #endregion

        #region Переопределения

        #region IExcelServiceData Members

        public override string FileExtention
        {
            get { return BaseItemServiceData.MRESPONSE_ON_EMPTY_EXTENTION; }
        }

        public override string FileName
        {
            get
            {
                // The name is a fixed prefix, then the creation date as yyyyMMdd and the time as
                // HHmmss, with each part separated by '$', then CodeFrom, '__', CodeTo, '__',
                // MemberCode and the extension; for a time of 9:05:03 the time part is 090503.
                return string.Format("ОтветНаОтсутствиеОтчета${0:D4}{1:D2}{2:D2}${3:D2}{4:D2}{5:D2}${6}__{7}__{8}{9}",
                    CreationDate.Year, CreationDate.Month, CreationDate.Day,
                    CreationDate.Hour, CreationDate.Minute, CreationDate.Second,
                    this.CodeFrom, this.CodeTo, MemberCode, FileExtention);
            }
        }

        #endregion

        public override BaseItemData Clone()
        {
            var res = new PermissionOnEmptyResponse();
            res.Author = Author;
            res.CreationDate = CreationDate;
            res.Description = Description;
            res.Id = Id;
            res.IdFrom = IdFrom;
            res.IdTo = IdTo;

            res.NameFrom = NameFrom;
            res.NameTo = NameTo;

            res.Transport = Transport;
            
            res.Year = Year;
            // Interval is cloned, not shared, so editing the copy leaves the original alone; a
            // null Interval stays null.
            res.Interval = Interval == null ? null : Interval.Clone();

            res.CodeFrom = CodeFrom;
            res.CodeTo = CodeTo;
            res.CodeTemplate = CodeTemplate;
            res.RevisionTemplate = RevisionTemplate;

            res.Version = Version;

            res.MemberCode = MemberCode;
            res.MemberName = MemberName;

            res.IdPermissionOnEmptyRequest = IdPermissionOnEmptyRequest;
            res.Kod = Kod;

            return res;
        }
        #endregion

        public static PermissionOnEmptyResponse CreateFromRequest(PermissionOnEmptyRequest req)
        {
            lock (__locker)
            {
                // The reply gets a new Id and the current time, and its from/to ids, codes and
                // names are swapped so it is addressed back to the request's sender. Kod and
                // Description are left unset, so IsEmptyKod is true until Kod is assigned.
                PermissionOnEmptyResponse result = new PermissionOnEmptyResponse()
                {
                    Id = Guid.NewGuid(),
                    CreationDate = DateTime.Now,

                    IdPermissionOnEmptyRequest = req.Id,

                    IdFrom = req.IdTo,
                    IdTo = req.IdFrom,


                    CodeFrom = req.CodeTo,
                    CodeTo = req.CodeFrom,

                    NameFrom = req.NameTo,
                    NameTo = req.NameFrom,

                    Transport = req.Transport,

                    Year = req.Year,

                    CodeTemplate = req.CodeTemplate,
                    RevisionTemplate = req.RevisionTemplate,
                    Interval = req.Interval.Clone(),


                    MemberCode = req.MemberCode,
                    MemberName = req.MemberName
                };

                return result;
            }
        }


        public static PermissionOnEmptyResponse ParseFromFile(string fileName)
        {
            lock (__locker)
            {
                // Parse takes the lock again on the same object; C# locks are reentrant for the
                // thread that holds them, so this nesting does not block.
                return Parse(XElement.Parse(Utils.ReadFile(fileName)));
            }
        }

        public static PermissionOnEmptyResponse Parse(XElement e)
        {
            lock (__locker)
            {
                PermissionOnEmptyResponse result = new PermissionOnEmptyResponse();

                // The properties assigned below are set after this call, so the values read here
                // take effect last.
                result.InitXAttributes(e);

                // Id, CreationDate and Year are required: a missing attribute throws when .Value
                // is read, and malformed text throws from the Guid, DateTime or int parsing.
                result.Id = new Guid(e.Attribute("Id").Value);
                if (e.Attribute("Author") != null)
                    result.Author = e.Attribute("Author").Value;
                result.CreationDate = DateTime.Parse(e.Attribute("CreationDate").Value);
                if (e.Attribute("Description") != null)
                    result.Description = e.Attribute("Description").Value;

                result.Year = int.Parse(e.Attribute("Year").Value);


                // Transport defaults to File when the attribute is absent; an unknown name makes
                // Enum.Parse throw.
                result.Transport = TransportEnum.File;
                if (e.Attribute("Transport") != null)
                    result.Transport = (TransportEnum)Enum.Parse(typeof(TransportEnum), e.Attribute("Transport").Value);

                if (e.Attribute("CodeTemplate") != null)
                    result.CodeTemplate = e.Attribute("CodeTemplate").Value;
                if (e.Attribute("RevisionTemplate") != null)
                    result.RevisionTemplate = e.Attribute("RevisionTemplate").Value;

                if (e.Attribute("MemberCode") != null)
                    result.MemberCode = e.Attribute("MemberCode").Value;
                if (e.Attribute("MemberName") != null)
                    result.MemberName = e.Attribute("MemberName").Value;

                if (e.Attribute("IdPermissionOnEmptyRequest") != null)
                    result.IdPermissionOnEmptyRequest = new Guid(e.Attribute("IdPermissionOnEmptyRequest").Value);
                if (e.Attribute("Kod") != null)
                    result.Kod = e.Attribute("Kod").Value;

                var eInterval = e.Element("Interval");
                // Without an Interval element the property is left unassigned.
                if (eInterval != null)
                    result.Interval = ExcelConvert.Interval.Parse(eInterval);
                return result;
            }
        }
    }
}
