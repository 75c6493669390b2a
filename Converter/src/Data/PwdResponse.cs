/*
 * Adds the request's Id and the password code to the inherited request fields. CreateFromRequest
 * turns a received PwdRequest into its answer by swapping the sender and receiver sides.
 * ToXElement extends the request element with IdRequest and Kod. Parse and ParseFromFile read that
 * element back and require more attributes than the request parser does. Clone and FileName mirror
 * the request versions, but with the response prefix and extension.
 */
using System;
using Converter.ExcelConvert;
using Shared.Utils;
using System.Xml.Linq;
using System.IO;

namespace Converter.Data
{
    /// <summary>
    /// Answer to a password request with the code; it keeps all request fields so it is written
    /// through the base serialiser.
    /// </summary>
    public class PwdResponse : PwdRequest
    {
        /// <summary>
        /// This lock is separate from the one in PwdRequest, so these static methods serialise only
        /// against each other. ParseFromFile re-enters it through Parse on the same thread.
        /// </summary>
        private static object __locker = new object();

        #region Свойства
        /// <summary>
        /// Id запроса
        /// </summary>
        private Guid _idRequest = new Guid();
        /// <summary>
        /// Links the answer to its request. CreateFromRequest fills it with the request's Id, and
        /// Parse requires it.
        /// </summary>
        public Guid IdRequest
        {
            get { return _idRequest; }
            set
            {
                _idRequest = value;
                RaisePropertyChanged("IdRequest");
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
                // IsEmptyKod is derived from Kod, so both names are raised.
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
            // The base call already writes every inherited attribute and the Cell and Interval
            // children. Only the two response attributes are added here, and adding again any
            // attribute the base writes would make XElement.Add throw.
            XElement res = base.ToXElement();

            // Renamed from the base tag so the file reads back as a response.
            res.Name = "PwdResponse";
            res.Add(new XAttribute("IdRequest", IdRequest.ToString()));
            // Kod is always written, even when it is empty. Parse reads it without a null check
            // and would throw on a file that lacks it.
            res.Add(new XAttribute("Kod", Kod ?? ""));

            return res;
        }
        #endregion

        #region Переопределения

        #region IExcelServiceData Members

        public override string FileExtention
        {
            get { return BaseItemServiceData.MRESPONSE_EXTENTION; }
        }

        public override string FileName
        {
            get
            {
                // Example: created 2024-03-05 09:07:02 gives Ответ$20240305$090702$ followed by
                // CodeFrom, "__", CodeTo and the extension.
                return string.Format("Ответ${0:D4}{1:D2}{2:D2}${3:D2}{4:D2}{5:D2}${6}__{7}{8}",
                    CreationDate.Year, CreationDate.Month, CreationDate.Day,
                    CreationDate.Hour, CreationDate.Minute, CreationDate.Second,
                    this.CodeFrom, this.CodeTo, FileExtention);
            }
        }

        #endregion

        public override BaseItemData Clone()
        {
            // Builds its own object instead of calling base.Clone, which would return a plain
            // PwdRequest. It copies the request fields as that method does, plus IdRequest and
            // Kod.
            var res = new PwdResponse();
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
            res.Cell = Cell != null ? Cell.Clone() : null;
            res.Transport = Transport;
            res.ReportName = ReportName;
            res.Year = Year;
            res.Interval = Interval != null ? Interval.Clone() : null;
            res.IdRequest = IdRequest;
            res.Kod = Kod;
            res.CodeFrom = CodeFrom;
            res.CodeTo = CodeTo;
            res.CodeTemplate = CodeTemplate;
            res.Version = Version;
            return res;
        }
        #endregion

        /// <summary>
        /// Swaps From and To so the answer returns to the requester; Cell and Interval are cloned
        /// and must not be null. Kod is left unset for the caller to fill.
        /// </summary>
        public static PwdResponse CreateFromRequest(PwdRequest req)
        {
            lock (__locker)
            {
                // Example: a request with IdFrom A, IdTo B, CodeFrom "x" and CodeTo "y" gives an
                // answer with IdFrom B, IdTo A, CodeFrom "y" and CodeTo "x", so its FileName lists
                // "y" first. Author and Description are not copied and stay null. ToXElement
                // writes them as empty attributes, which satisfies Parse.
                PwdResponse result = new PwdResponse()
                {
                    Id = Guid.NewGuid(),
                    Cell = req.Cell.Clone(),
                    CreationDate = DateTime.Now,
                    IdFrom = req.IdTo,
                    IdTo = req.IdFrom,

                    CodeFrom = req.CodeTo,
                    CodeTo = req.CodeFrom,

                    NameFrom = req.NameTo,
                    NameTo = req.NameFrom,

                    ReportName = req.ReportName,
                    Transport = req.Transport,
                    IdTemplate = req.IdTemplate,
                    IdReport = req.IdReport,

                    IdRequest = req.Id,

                    Year = req.Year,
                    CodeTemplate = req.CodeTemplate,
                    Interval = req.Interval.Clone()
                };

                return result;
            }
        }

        /// <summary>
        /// Unlike the request parser, Author, Description, Kod and IdRequest are required here and
        /// throw when absent.
        /// </summary>
        public static PwdResponse Parse(XElement e)
        {
            lock (__locker)
            {
                PwdResponse result = new PwdResponse();

                result.InitXAttributes(e);

                result.Id = new Guid(e.Attribute("Id").Value);
                // Author and Description are read without a null check. Files written by
                // ToXElement always carry them, as empty strings when they are unset.
                result.Author = e.Attribute("Author").Value;
                result.CreationDate = DateTime.Parse(e.Attribute("CreationDate").Value);
                result.Description = e.Attribute("Description").Value;
                result.IdTemplate = new Guid(e.Attribute("IdTemplate").Value);

                result.IdReport = new Guid(e.Attribute("IdReport").Value);

                // Transport defaults to File and is overwritten only when the attribute is
                // present.
                result.Transport = TransportEnum.File;
                // CodeFrom and CodeTo are read here explicitly besides InitXAttributes.
                if (e.Attribute("CodeFrom") != null)
                    result.CodeFrom = e.Attribute("CodeFrom").Value;
                if (e.Attribute("CodeTo") != null)
                    result.CodeTo = e.Attribute("CodeTo").Value;

                if (e.Attribute("Transport") != null)
                    result.Transport = (TransportEnum)Enum.Parse(typeof(TransportEnum), e.Attribute("Transport").Value);
                if (e.Attribute("ReportName") != null)
                    result.ReportName = e.Attribute("ReportName").Value;
                if (e.Attribute("CodeTemplate") != null)
                    result.CodeTemplate = e.Attribute("CodeTemplate").Value;
                // Year is required and is parsed as an integer, so "2024" becomes 2024. A missing
                // attribute throws NullReferenceException at the Value access.
                result.Year = int.Parse(e.Attribute("Year").Value);
                var eCell = e.Element("Cell");
                if (eCell != null)
                    result.Cell = Cell.Parse(eCell);
                // Kod and IdRequest are both required. If either is absent, the whole parse throws
                // and no partial response is returned.
                result.Kod = e.Attribute("Kod").Value;
                result.IdRequest = new Guid(e.Attribute("IdRequest").Value);
                var eInterval = e.Element("Interval");
                if (eInterval != null)
                    result.Interval = Interval.Parse(eInterval);
                return result;
            }
        }

        public static PwdResponse ParseFromFile(string fileName)
        {
            lock (__locker)
            {
                // The root's name is not checked. A file without Kod or IdRequest fails here, even
                // if it is otherwise a valid request.
                return Parse(XElement.Parse(Utils.ReadFile(fileName)));
            }
        }
    }
}
