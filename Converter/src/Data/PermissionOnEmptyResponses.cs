/*
 * Builds a PermissionOnEmptyResponses collection from XML by parsing PermissionOnEmptyResponse
 * elements under optional Send and Receive children into the matching lists. Each item goes
 * through PermissionOnEmptyResponse.Parse, which takes its own lock, while this class's static
 * lock serializes its own Parse calls.
 */
using System;
using Shared.Utils;
using System.Xml.Linq;

namespace Converter.Data
{
    public class PermissionOnEmptyResponses : TBaseProperty<PermissionOnEmptyResponse>
    {
        private static object __locker = new object();

        public override string TagName
        {
            get { return "PermissionOnEmptyResponses"; }
        }

        public static PermissionOnEmptyResponses Parse(XElement e)
        {
            lock (__locker)
            {
                PermissionOnEmptyResponses res = new PermissionOnEmptyResponses();

                XElement Send = e.Element("Send");
                // An absent Send or Receive child leaves that list empty, and only direct
                // PermissionOnEmptyResponse children are read.
                if (Send != null)
                    foreach (XElement p in Send.Elements("PermissionOnEmptyResponse"))
                        res.Send.Add(PermissionOnEmptyResponse.Parse(p));

                XElement Receive = e.Element("Receive");
                if (Receive != null)
                    foreach (XElement p in Receive.Elements("PermissionOnEmptyResponse"))
                        res.Receive.Add(PermissionOnEmptyResponse.Parse(p));

                return res;
            }
        }
    }
}
