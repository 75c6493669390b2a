/*
 * Matches an organization record being removed with the record replacing it. Parse picks the two
 * out of the child elements by their Destination attribute, so element order does not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared;
using Shared.Utils;
using Contracts;
using System.Xml.Linq;

namespace Converter.Data
{
    /// <summary>
    /// Сопоставление удаляемых организаций с вновь вставляемыми
    /// </summary>
    public class OrganizationPair : IToXElement
    {
        /// <summary>
        /// Удаляемая запись
        /// </summary>
        public Organization OrganizationFrom { get; set; }

        /// <summary>
        /// Вставляемая запись
        /// </summary>
        public Organization OrganizationTo { get; set; }

        public OrganizationPair Clone()
        {
            // Both organizations must be set, since each is cloned in turn.
            return new OrganizationPair()
            {
                OrganizationFrom = OrganizationFrom.Clone(),
                OrganizationTo = OrganizationTo.Clone()
            };
        }

        private readonly static object __locker = new object();
        public static OrganizationPair Parse(XElement e)
        {
            lock (__locker)
            {
                OrganizationPair res = new OrganizationPair();
                List<Organization> _list = new List<Organization>();
                foreach (var item in e.Elements("Organization"))
                    _list.Add(Organization.Parse(item));

                // Each Organization child needs a Destination attribute for this lookup. The match
                // ignores case, so "Source" counts as source, and with no match the property stays
                // null.
                res.OrganizationFrom = _list.FirstOrDefault(a => a.Destination.ToLower() == "source");
                res.OrganizationTo = _list.FirstOrDefault(a => a.Destination.ToLower() == "target");
                return res;
            }
        }

        public XElement ToXElement()
        {
            var el = new XElement("OrganizationPair");
            // Written in the order from, then to. Parse tells them apart by Destination, not by
            // position.
            el.Add(OrganizationFrom.ToXElement());
            el.Add(OrganizationTo.ToXElement());
            return el;
        }
    }
}
