/*
 * Script step that adds a list of organizations, each carried with its child tree. Clone
 * deep-copies the list, and the XML form holds one Organization element per entry.
 */
using System;
using System.Collections.Generic;
using Shared;
using Shared.Utils;
using System.Windows;

using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// Вставка вложенного в базу организаций
    /// </summary>
    public class OrganizationAdd : OrganizationScriptItem
    {
        /// <summary>
        /// Вложенные организации
        /// </summary>
        public List<Organization> OrganizationList { get; set; }

        public OrganizationAdd()
        {
            // Starts non-null so Clone and Parse can add entries directly.
            OrganizationList = new List<Organization>();
        }
        public override OrganizationScriptItem Clone()
        {
            var res = new OrganizationAdd();
            foreach (var item in OrganizationList)
                res.OrganizationList.Add(item.Clone());
            return res;
        }

        public override XElement ToXElement()
        {
            var el = new XElement("OrganizationAdd");
            foreach(var item in OrganizationList)
            {
                el.Add(item.ToXElement());
            }
            return el;
        }

        private readonly static object __locker = new object();
        public static OrganizationAdd Parse(XElement e)
        {
            lock (__locker)
            {
                OrganizationAdd res = new OrganizationAdd();
                // Only child elements named Organization are read. Any other child is skipped, and
                // an element with none gives an empty list.
                foreach(var o in e.Elements("Organization"))
                    res.OrganizationList.Add(Organization.Parse(o));
                return res;
            }
        }
    }
}
