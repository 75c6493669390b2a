/*
 * Mirrors PwdRequests for replies: PwdResponse elements under optional Send and Receive children
 * are parsed with PwdResponse.Parse into the matching lists, under a static lock private to this
 * class.
 */
using System;
using Converter.ExcelConvert;
using System.Xml.Linq;
using Shared.Utils;

namespace Converter.Data
{
    public class PwdResponses : TBaseProperty<PwdResponse>
    {
        private static object __locker = new object();

        #region TBaseProperty<PwdResponse> Members

        public override string TagName
        {
            get { return "PwdResponses"; }
        }

        #endregion

        public static PwdResponses Parse(XElement e)
        {
            lock (__locker)
            {
                PwdResponses res = new PwdResponses();

                XElement Send = e.Element("Send");
                // Only direct PwdResponse children are read, and a missing Send or Receive element
                // leaves that list empty.
                if (Send != null)
                    foreach (XElement p in Send.Elements("PwdResponse"))
                        res.Send.Add(PwdResponse.Parse(p));

                XElement Receive = e.Element("Receive");
                if (Receive != null)
                    foreach (XElement p in Receive.Elements("PwdResponse"))
                        res.Receive.Add(PwdResponse.Parse(p));
                return res;
            }
        }
    }
}
