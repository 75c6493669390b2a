/*
 * Script step that deletes a list of organizations. Clone deep-copies each one with its children,
 * and ToXElement writes an OrganizationDelete element with one Organization child per entry.
 */
using System;
using System.Collections.Generic;
using Shared;
using Shared.Utils;
using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// Удаление организаций
    /// </summary>
    public class OrganizationDelete : OrganizationScriptItem
    {
        /// <summary>
        /// Удаляемые организации
        /// </summary>
        public List<Organization> OrganizationList { get; set; }

        public OrganizationDelete()
        {
            // Created empty so an instance is usable at once and Parse and Clone can append to it.
            OrganizationList = new List<Organization>();
        }

        public override OrganizationScriptItem Clone()
        {
            var res = new OrganizationDelete();
            foreach(var item in OrganizationList)
                res.OrganizationList.Add(item.Clone());
            return res;
        }

        public override XElement ToXElement()
        {
            var el = new XElement("OrganizationDelete");
            foreach (var item in OrganizationList)
            {
                el.Add(item.ToXElement());
            }
            return el;
        }

        private readonly static object __locker = new object();
        public static OrganizationDelete Parse(XElement e)
        {
            lock (__locker)
            {
                OrganizationDelete res = new OrganizationDelete();
                // Reads only Organization children, in document order, which matches what
                // ToXElement writes. Other elements are ignored.
                foreach (var o in e.Elements("Organization"))
                    res.OrganizationList.Add(Organization.Parse(o));
                return res;
            }
        }
    }
}
