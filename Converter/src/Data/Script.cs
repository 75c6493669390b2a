/*
 * Describes an update script: identifying and routing attributes plus an ordered list of
 * organization add, edit and delete items. ToXElement writes a "Script" element that leaves out
 * empty attributes and holds the items as children in list order. Parse reads that shape back, and
 * ParseFromFile does the same from a file. Clone gives a copy whose item list is rebuilt from each
 * item's Clone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Controls;

namespace Converter.Data
{
    public class Script : BaseItemData
    {
        private static object __locker = new object();

        public Guid Id { get; set; }

        public DateTime CreationDate { get; set; }

        public string TargetType { get; set; }

        public string AuthorDescription { get; set; }

        public string Description { get; set; }

        public List<OrganizationScriptItem> OrganizationScriptItemList { get; set; }

        /// <summary>
        /// Every new Script gets a fresh Id and the current local time, and Parse keeps these
        /// generated values when the element lacks Id or CreationDate. The item list starts empty,
        /// never null.
        /// </summary>
        public Script(String targetType)
        {
            Id = Guid.NewGuid();
            CreationDate = DateTime.Now;
            TargetType = targetType;

            OrganizationScriptItemList = new List<OrganizationScriptItem>();
        }

        /// <summary>
        /// Items are cloned one by one into the copy's own list, so adding to or removing from
        /// either list leaves the other unchanged.
        /// </summary>
        public override BaseItemData Clone()
        {
            Script script = new Script(this.TargetType);
            script.CodeFrom = this.CodeFrom;
            script.CodeTo = this.CodeTo;
            script.CreationDate = this.CreationDate;
            script.Id = this.Id;
            script.IdFrom = this.IdFrom;
            script.IdTo = this.IdTo;
            script.NameFrom = this.NameFrom;
            script.NameTo = this.NameTo;
            script.TargetType = this.TargetType;
            script.Version = this.Version;
            script.Description = this.Description;
            script.AuthorDescription = this.AuthorDescription;

            foreach (OrganizationScriptItem o in this.OrganizationScriptItemList)
                script.OrganizationScriptItemList.Add(o.Clone());

            return script;
        }

        /// <summary>
        /// Every attribute is optional, and a missing TargetType is passed to the constructor as
        /// null.
        /// </summary>
        public static new Script Parse(XElement e)
        {
            lock (__locker)
            {

                Script result = (e.Attribute("TargetType") == null) ? new Script(null) : new Script(e.Attribute("TargetType").Value);

                if (e.Attribute("Id") != null)
                    result.Id = new Guid(e.Attribute("Id").Value);
                if (e.Attribute("CreationDate") != null)
                    result.CreationDate = DateTime.Parse(e.Attribute("CreationDate").Value);
                if (e.Attribute("NameFrom") != null)
                    result.NameFrom = e.Attribute("NameFrom").Value;
                if (e.Attribute("IdFrom") != null)
                    result.IdFrom = new Guid(e.Attribute("IdFrom").Value);
                if (e.Attribute("CodeFrom") != null)
                    result.CodeFrom = e.Attribute("CodeFrom").Value;
                if (e.Attribute("CodeTo") != null)
                    result.CodeTo = e.Attribute("CodeTo").Value;
                if (e.Attribute("NameTo") != null)
                    result.NameTo = e.Attribute("NameTo").Value;
                if (e.Attribute("IdTo") != null)
                    result.IdTo = new Guid(e.Attribute("IdTo").Value);
                if (e.Attribute("Description") != null)
                    result.Description = e.Attribute("Description").Value;
                if (e.Attribute("AuthorDescription") != null)
                    result.AuthorDescription = e.Attribute("AuthorDescription").Value;

                OrganizationScriptItem o = null;

                // Each child element, in document order, must be OrganizationAdd, OrganizationEdit
                // or OrganizationDelete and is parsed by the matching class. Any other name throws
                // InvalidOperationException with a message naming the element, and the partly
                // built script is discarded.
                foreach (XElement s in e.Elements())
                {
                    switch (s.Name.ToString())
                    {
                        case "OrganizationAdd":
                            o = OrganizationAdd.Parse(s);
                            break;
                        case "OrganizationEdit":
                            o = OrganizationEdit.Parse(s);
                            break;
                        case "OrganizationDelete":
                            o = OrganizationDelete.Parse(s);
                            break;
                        default:
                            throw new InvalidOperationException(String.Format("Элемент {0} не поддерживается", s.Name.ToString()));
                    }

                    // Reached only after one of the three cases has set o, because the default
                    // case throws.
                    result.OrganizationScriptItemList.Add(o);
                }

                return result;
            }
        }

        /// <summary>
        /// Reads the file text through Utils.ReadFile and hands it to Parse, which takes the same
        /// lock again. A C# lock is reentrant for the thread that holds it, so this does not
        /// deadlock.
        /// </summary>
        public static new Script ParseFromFile(String fileName)
        {
            lock (__locker)
            {
                return Parse(XElement.Parse(Utils.ReadFile(fileName)));
            }
        }


        /// <summary>
        /// Empty strings, Guid.Empty and DateTime.MinValue are not written, so Parse keeps the
        /// constructor's defaults for them. For example, an Id of Guid.Empty is not stored and
        /// comes back as a new random Guid.
        /// </summary>
        public override XElement ToXElement()
        {
            XElement xe = new XElement("Script");
            if (!string.IsNullOrEmpty(this.TargetType))
                xe.Add(new XAttribute("TargetType", this.TargetType));
            if (this.Id != Guid.Empty)
                xe.Add(new XAttribute("Id", this.Id.ToString()));
            if (this.CreationDate != DateTime.MinValue)
                xe.Add(new XAttribute("CreationDate", this.CreationDate));
            if (!string.IsNullOrEmpty(this.NameFrom))
                xe.Add(new XAttribute("NameFrom", this.NameFrom));
            if (this.IdFrom != Guid.Empty)
                xe.Add(new XAttribute("IdFrom", this.IdFrom.ToString()));
            if (!string.IsNullOrEmpty(this.CodeFrom))
                xe.Add(new XAttribute("CodeFrom", this.CodeFrom));
            if (!string.IsNullOrEmpty(this.CodeTo))
                xe.Add(new XAttribute("CodeTo", this.CodeTo));
            if (!string.IsNullOrEmpty(this.NameTo))
                xe.Add(new XAttribute("NameTo", this.NameTo));
            if (!string.IsNullOrEmpty(this.Description))
                xe.Add(new XAttribute("Description", this.Description));
            if (!string.IsNullOrEmpty(this.AuthorDescription))
                xe.Add(new XAttribute("AuthorDescription", this.AuthorDescription));
            if (this.IdTo != Guid.Empty)
                xe.Add(new XAttribute("IdTo", this.IdTo.ToString()));

            // Items are appended after the attributes in list order, and Parse rebuilds them in
            // that same order.
            foreach (OrganizationScriptItem oe in OrganizationScriptItemList)
                xe.Add(oe.ToXElement());
            return xe;
        }
    }
}
