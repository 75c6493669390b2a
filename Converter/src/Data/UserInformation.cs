/*
 * Serialises the contact details of a responsible person to and from XML: id, creation time, full
 * name, post, phones and e-mail addresses. It also derives a file name and makes deep copies.
 * ToXElement writes attributes plus optional Phones and Emails children, and Parse reads the same
 * shape back. The static Parse and ParseFromFile share one class-wide lock. UserInformations
 * gathers parsed items from Send and Receive sections.
 */
using System;
using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace Converter.Data
{
    /// <summary>
    /// Contact details of the person responsible for reporting, sent between organisations.
    /// </summary>
    public class UserInformation : BaseItemServiceData
    {
        private Guid _id;
        private DateTime _creationDate;
        private String _responsibleFullName;
        private String _responsiblePost;
        private ObservableCollection<Phone> _phones;
        private ObservableCollection<Email> _eMails;

        public Guid Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public DateTime CreationDate { get { return _creationDate; } set { _creationDate = value; RaisePropertyChanged("CreationDate"); } }
        public String ResponsibleFullName { get { return _responsibleFullName; } set { _responsibleFullName = value; RaisePropertyChanged("ResponsibleFullName"); } }
        public String ResponsiblePost { get { return _responsiblePost; } set { _responsiblePost = value; RaisePropertyChanged("ResponsiblePost"); } }
        /// <summary>
        /// The setter replaces the whole collection and raises Phones. Adding or removing items is
        /// reported only through the collection's own CollectionChanged event.
        /// </summary>
        public ObservableCollection<Phone> Phones { get { return _phones; } set { _phones = value; RaisePropertyChanged("Phones"); } }
        public ObservableCollection<Email> EMails { get { return _eMails; } set { _eMails = value; RaisePropertyChanged("EMails"); } }

        /// <summary>
        /// Example: created 2024-03-05 14:07:09 with CodeTo "X1" gives
        /// "Пользователь$20240305$140709$X1" followed by the extension.
        /// </summary>
        public override String FileName
        {
            get
            {
                // Only CodeTo appears in the name, with the extension appended directly after it,
                // so the name depends on the recipient code and the creation time to the second.
                return String.Format("Пользователь${0:D4}{1:D2}{2:D2}${3:D2}{4:D2}{5:D2}${6}{7}",
                                     CreationDate.Year,
                                     CreationDate.Month,
                                     CreationDate.Day,
                                     CreationDate.Hour,
                                     CreationDate.Minute,
                                     CreationDate.Second,
                                     CodeTo,
                                     FileExtention);
            }
        }

        public override string FileExtention
        {
            get { return USERINFO_EXTENTION; }
        }

        /// <summary>
        /// Phones and Emails elements are written only when the collection is not null; an empty
        /// collection still produces an empty element.
        /// </summary>
        public override XElement ToXElement()
        {
            XElement xEl = new XElement("UserInformation");
            // Here Id is added before the base properties, while Ticket adds the base properties
            // first. Parse reads attributes by name, so attribute order does not matter.
            xEl.Add(
                        new XAttribute("Id", Id)
                   );
            addPropertiesToXElement(xEl);

            xEl.Add(new XAttribute("CreationDate", CreationDate));
            // ResponsibleFullName and ResponsiblePost are written unconditionally and Parse
            // requires both attributes.
            xEl.Add(new XAttribute("ResponsibleFullName", ResponsibleFullName));
            // As with the line above, a null value makes the XAttribute constructor throw
            // ArgumentNullException, so both texts must be set before serialising.
            xEl.Add(new XAttribute("ResponsiblePost", ResponsiblePost));
            if (Phones != null)
            {
                XElement xPhones = new XElement("Phones");
                // Each phone writes its own element; Parse reads back only children named Phone.
                foreach (Phone phone in Phones)
                    xPhones.Add(phone.ToXElement());
                xEl.Add(xPhones);
            }
            if (EMails != null)
            {
                XElement xEmails = new XElement("Emails");
                // Parse reads back only children named Email, so other element names written here
                // are skipped when reading.
                foreach (Email email in EMails)
                    xEmails.Add(email.ToXElement());
                xEl.Add(xEmails);
            }
            return xEl;
        }
        /// <summary>
        /// Shared by Parse and ParseFromFile. It is reentrant, so ParseFromFile can call Parse
        /// while holding it.
        /// </summary>
        private static object __locker = new object();
        /// <summary>
        /// Missing Phones or Emails elements leave the collection null, mirroring ToXElement, so
        /// null and empty survive a round trip.
        /// </summary>
        public static UserInformation Parse(XElement e)
        {
            lock (__locker)
            {
                UserInformation usInfo   = new UserInformation();
                // A missing Id or CreationDate attribute throws here, and so does a missing
                // ResponsibleFullName or ResponsiblePost below, so the whole item fails to parse.
                usInfo.Id = new Guid(e.Attribute("Id").Value);
                usInfo.InitXAttributes(e);
                usInfo.CreationDate = DateTime.Parse(e.Attribute("CreationDate").Value);
                usInfo.ResponsibleFullName = e.Attribute("ResponsibleFullName").Value;
                usInfo.ResponsiblePost = e.Attribute("ResponsiblePost").Value;
                if (e.Element("Phones") != null)
                {
                    usInfo.Phones = new ObservableCollection<Phone>();
                    // Children with names other than Phone are ignored, and phones are added in
                    // document order.
                    foreach (XElement xElPhone in e.Element("Phones").Elements("Phone"))
                        usInfo.Phones.Add(Phone.Parse(xElPhone));
                }
                if (e.Element("Emails") != null)
                {
                    usInfo.EMails = new ObservableCollection<Email>();
                    foreach (XElement xElEMail in e.Element("Emails").Elements("Email"))
                        usInfo.EMails.Add(Email.Parse(xElEMail));
                }
                return usInfo;
            }
        }

        public static UserInformation ParseFromFile(String fileName)
        {
            lock (__locker)
            {
                return Parse(XElement.Parse(Utils.ReadFile(fileName)));
            }
        }

        /// <summary>
        /// Phones and emails are cloned item by item so the copy's lists can change independently.
        /// </summary>
        public override BaseItemData Clone()
        {
            // Id and CreationDate are kept, so the copy produces the same FileName as the
            // original.
            UserInformation result = new UserInformation()
            {
                Id = this.Id,
                NameFrom = this.NameFrom,
                IdFrom = this.IdFrom,
                NameTo = this.NameTo,
                IdTo = this.IdTo,
                CreationDate = this.CreationDate,
                ResponsibleFullName = this.ResponsibleFullName,
                ResponsiblePost = this.ResponsiblePost,
                CodeFrom = this.CodeFrom,
                CodeTo = this.CodeTo,
                Version = this.Version
            };
            if (this.Phones != null)
            {
                result.Phones = new ObservableCollection<Phone>();
                foreach (var phone in this.Phones)
                    result.Phones.Add((phone.Clone() as Phone));
            }
            if (this.EMails != null)
            {
                result.EMails = new ObservableCollection<Email>();
                foreach (var mail in this.EMails)
                    result.EMails.Add((mail.Clone() as Email));
            }
            return result;
        }
    }
    public class UserInformations : TBaseProperty<UserInformation>
    {
        public override string TagName { get { return "UserInformations"; } }
        /// <summary>
        /// This lock is separate from UserInformation's, which each nested Parse call also takes.
        /// </summary>
        private static object __locker = new object();
        public static UserInformations Parse(XElement e)
        {
            lock (__locker)
            {
                UserInformations usInfos = new UserInformations();
                // A missing Send or Receive section leaves that list unchanged, and only
                // UserInformation children are read, in document order.
                XElement xSend = e.Element("Send");
                if (xSend != null)
                    foreach (XElement xEl in xSend.Elements("UserInformation"))
                        usInfos.Send.Add(UserInformation.Parse(xEl));
                XElement xReceive = e.Element("Receive");
                if (xReceive != null)
                    foreach (XElement xEl in xReceive.Elements("UserInformation"))
                        usInfos.Receive.Add(UserInformation.Parse(xEl));
                return usInfos;
            }
        }

    }
}
