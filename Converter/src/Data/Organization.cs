/*
 * Organization tree node with an Id, a set of string attributes and optional child organizations.
 * Clone copies the whole subtree, and ToXElement and Parse convert it to and from nested
 * Organization elements. Serialization writes only values that are set, so an empty Id, empty
 * strings and an empty child list are dropped. Parse brings them back as Guid.Empty, null and a
 * null Children list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Shared;
using Shared.Utils;
using Contracts;

namespace Converter.Data
{
    public class Organization : IToXElement
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string AppLevel { get; set; }
        public string Code { get; set; }
        public string Destination { get; set; }
        /// <summary>
        /// Null when the node has no children after Parse, so code reading it must allow for null.
        /// </summary>
        public List<Organization> Children { get; set; }
        public string ParentCode { get; set; }

        public Organization() { }

        public Organization Clone()
        {
            var res = new Organization();
            res.AppLevel = AppLevel;
            res.Code = Code;
            res.Destination = Destination;
            res.Id = Id;
            res.Name = Name;
            res.ParentCode = ParentCode;
            // Each child is cloned recursively, so the copy shares no Organization objects with
            // this tree.
            if (Children != null)
            {
                res.Children = new List<Organization>();
                foreach(var item in Children)
                {
                    res.Children.Add(item.Clone());
                }
            }
            return res;
        }

        public XElement ToXElement()
        {
            var el = new XElement("Organization");
            if (Id != Guid.Empty)
                el.Add(new XAttribute("Id", Id.ToString()));
            if (!string.IsNullOrEmpty(Name))
                el.Add(new XAttribute("Name", Name));
            if(!string.IsNullOrEmpty(AppLevel))
                el.Add(new XAttribute("AppLevel", AppLevel));
            if(!string.IsNullOrEmpty(Code))
                el.Add(new XAttribute("Code", Code));
            if (!string.IsNullOrEmpty(Destination))
                el.Add(new XAttribute("Destination", Destination));
            if( !string.IsNullOrEmpty(ParentCode))
                el.Add(new XAttribute("ParentCode", ParentCode));
            // Children are appended after the attributes, in list order, each as its own nested
            // subtree.
            if((Children!=null)&&Children.Any())
            {
                foreach(var c in Children)
                {
                    el.Add(c.ToXElement());
                }
            }
            return el;
        }

        private readonly static object __locker = new object();
        public static Organization Parse(XElement e)
        {
            // The recursive Parse calls below re-enter this lock on the same thread, which Monitor
            // allows.
            lock (__locker)
            {
                Organization res = new Organization();

                if (e.Attribute("Id") != null)
                    res.Id = new Guid(e.Attribute("Id").Value);

                if (e.Attribute("Name") != null)
                    res.Name = e.Attribute("Name").Value;

                if (e.Attribute("AppLevel") != null)
                    res.AppLevel = e.Attribute("AppLevel").Value;

                if (e.Attribute("Code") != null)
                    res.Code = e.Attribute("Code").Value;

                if (e.Attribute("Destination") != null)
                    res.Destination = e.Attribute("Destination").Value;

                if (e.Attribute("ParentCode") != null)
                    res.ParentCode = e.Attribute("ParentCode").Value;

                if (e.Elements().Any())
                {
                    res.Children = new List<Organization>();
                    // Every child element is parsed as an Organization, whatever its name.
                    foreach (var c in e.Elements())
                    {
                        res.Children.Add(Organization.Parse(c));
                    }
                }
                return res;
            }
        }
    }
}
