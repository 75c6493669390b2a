/*
 * Script step that edits organizations, each edit being an OrganizationPair of the record before
 * and after the change. Clone, ToXElement and Parse all work pair by pair, delegating to
 * OrganizationPair.
 */
using System;
using System.Collections.Generic;
using Shared;
using Shared.Utils;
using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// Изменение организаций
    /// </summary>
    public class OrganizationEdit : OrganizationScriptItem
    {
        /// <summary>
        /// Организации до и после изменений
        /// </summary>
        public List<OrganizationPair> OrganizationPairList { get; set; }

        public OrganizationEdit()
        {
            // Created empty so entries can be appended without a null check.
            OrganizationPairList = new List<OrganizationPair>();
        }

        public override OrganizationScriptItem Clone()
        {
            var res = new OrganizationEdit();
            // Each pair is cloned deeply, so the copy shares no Organization objects with this
            // one.
            foreach (var item in OrganizationPairList)
                res.OrganizationPairList.Add(item.Clone());
            return res;
        }

        public override XElement ToXElement()
        {
            var el = new XElement("OrganizationEdit");
            foreach (var item in OrganizationPairList)
            {
                el.Add(item.ToXElement());
            }
            return el;
        }

        private readonly static object __locker = new object();
        public static OrganizationEdit Parse(XElement e)
        {
            lock (__locker)
            {
                OrganizationEdit res = new OrganizationEdit();
                // Only OrganizationPair children are read, so an element whose children all have
                // other names parses to an empty list.
                foreach (var o in e.Elements("OrganizationPair"))
                    res.OrganizationPairList.Add(OrganizationPair.Parse(o));
                return res;
            }
        }
    }
}
