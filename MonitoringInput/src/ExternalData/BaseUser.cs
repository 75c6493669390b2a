using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter.Data;

namespace MonitoringInput.ExternalData
{
    /// <summary>
    /// An organisation the program acts for, with its responsible person. Users are kept in the
    /// user storage file (ConfigHelper.UserStorageFileName), each as an element named RootName.
    /// </summary>
    public abstract class BaseUser
    {
        private static readonly object __locker = new object();

        public abstract string RootName { get; }

        public string Code { get; set; }
        public Guid IdOrganization { get; set; }
        public string OrganizationName { get; set; }
        public AppLevelEnum AppLevel { get; set; }
        public bool IsFGO { get; set; }
        public bool IsSubjectRF { get; set; }
        public bool HasTerritoryItems { get; set; }
        public string ResponsibleFullName { get; set; }
        public string ResponsiblePost { get; set; }
        public string Rank { get; set; }
        public ObservableCollection<Phone> Phones { get; set; } = new ObservableCollection<Phone>();
        public ObservableCollection<Email> Emails { get; set; } = new ObservableCollection<Email>();

        /// <summary>
        /// The code, or null when none is set.
        /// </summary>
        public string GetCode()
        {
            return string.IsNullOrEmpty(Code) ? null : Code;
        }

        /// <summary>
        /// A copy of the same kind with its own phone and e-mail lists.
        /// </summary>
        public BaseUser Clone()
        {
            var user = (BaseUser)MemberwiseClone();
            user.parse(ToXElement());
            return user;
        }

        /// <summary>
        /// Equal when everything that is saved is equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var user = obj as BaseUser;
            return user != null && XNode.DeepEquals(ToXElement(), user.ToXElement());
        }

        public override int GetHashCode()
        {
            return ToXElement().ToString().GetHashCode();
        }

        public XElement ToXElement()
        {
            var texts = new[] { new { Name = "Code", Value = Code }, new { Name = "OrganizationName", Value = OrganizationName },
                                new { Name = "ResponsibleFullName", Value = ResponsibleFullName },
                                new { Name = "ResponsiblePost", Value = ResponsiblePost }, new { Name = "Rank", Value = Rank } };
            // Texts that are not set are left out, so they read back as null.
            return new XElement(RootName,
                texts.Where(a => a.Value != null).Select(a => new XAttribute(a.Name, a.Value)),
                new XAttribute("IdOrganization", IdOrganization),
                new XAttribute("AppLevel", AppLevel),
                new XAttribute("IsFGO", IsFGO),
                new XAttribute("IsSubjectRF", IsSubjectRF),
                new XAttribute("HasTerritoryItems", HasTerritoryItems),
                new XElement("Phones", Phones.Select(a => a.ToXElement())),
                new XElement("Emails", Emails.Select(a => a.ToXElement())));
        }

        private void parse(XElement e)
        {
            Code = (string)e.Attribute("Code");
            OrganizationName = (string)e.Attribute("OrganizationName");
            ResponsibleFullName = (string)e.Attribute("ResponsibleFullName");
            ResponsiblePost = (string)e.Attribute("ResponsiblePost");
            Rank = (string)e.Attribute("Rank");
            IdOrganization = (Guid)e.Attribute("IdOrganization");
            AppLevel = (AppLevelEnum)Enum.Parse(typeof(AppLevelEnum), (string)e.Attribute("AppLevel"));
            IsFGO = (bool)e.Attribute("IsFGO");
            IsSubjectRF = (bool)e.Attribute("IsSubjectRF");
            HasTerritoryItems = (bool)e.Attribute("HasTerritoryItems");
            Phones = new ObservableCollection<Phone>(e.Element("Phones").Elements("Phone").Select(Phone.Parse));
            Emails = new ObservableCollection<Email>(e.Element("Emails").Elements("Email").Select(Email.Parse));
        }

        /// <summary>
        /// Writes this user into the user storage file, in place of the earlier one of its kind.
        /// </summary>
        public void Save()
        {
            lock (__locker)
            {
                var root = File.Exists(ConfigHelper.UserStorageFileName) ? XElement.Load(ConfigHelper.UserStorageFileName) : new XElement("Users");
                root.Elements(RootName).Remove();
                root.Add(ToXElement());
                root.Save(ConfigHelper.UserStorageFileName);
            }
        }

        /// <summary>
        /// Reads the user of kind T from the user storage file; a user never saved is empty.
        /// </summary>
        public static T Load<T>() where T : BaseUser, new()
        {
            lock (__locker)
            {
                var user = new T();
                var e = File.Exists(ConfigHelper.UserStorageFileName) ? XElement.Load(ConfigHelper.UserStorageFileName).Element(user.RootName) : null;
                if (e != null)
                    user.parse(e);
                return user;
            }
        }
    }
}
