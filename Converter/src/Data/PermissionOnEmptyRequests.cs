/*
 * Builds a PermissionOnEmptyRequests collection from XML by reading request elements under
 * optional Send and Receive children into the matching lists. Each item is parsed by
 * PermissionOnEmptyRequest.Parse, and a static lock keeps this class's Parse calls from running at
 * the same time.
 */
using System;
using Shared.Utils;
using System.Xml.Linq;

namespace Converter.Data
{
    public class PermissionOnEmptyRequests : TBaseProperty<PermissionOnEmptyRequest>
    {
        private static object __locker = new object();

        public override string TagName
        {
            get { return "PermissionOnEmptyRequests"; }
        }
        public static PermissionOnEmptyRequests Parse(XElement e)
        {
            lock (__locker)
            {
                PermissionOnEmptyRequests res = new PermissionOnEmptyRequests();

                XElement Send = e.Element("Send");
                // A missing Send or Receive child leaves that list empty, and child elements with
                // other names are skipped.
                if (Send != null)
                    foreach (XElement p in Send.Elements("PermissionOnEmptyRequest"))
                        res.Send.Add(PermissionOnEmptyRequest.Parse(p));

                XElement Receive = e.Element("Receive");
                if (Receive != null)
                    foreach (XElement p in Receive.Elements("PermissionOnEmptyRequest"))
                        res.Receive.Add(PermissionOnEmptyRequest.Parse(p));

                return res;
            }
        }
    }
}
