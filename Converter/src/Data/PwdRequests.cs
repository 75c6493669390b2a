/*
 * Builds a PwdRequests collection from XML: PwdRequest elements under an optional Send child fill
 * the Send list, and those under an optional Receive child fill the Receive list, each parsed by
 * PwdRequest.Parse. A static lock keeps this class's Parse calls from running concurrently.
 */
using System;
using Converter.ExcelConvert;
using System.Xml.Linq;
using Shared.Utils;

namespace Converter.Data
{
    /// <summary>
    /// Коллекция запросов
    /// </summary>
    public class PwdRequests : TBaseProperty<PwdRequest>
    {
        private static object __locker = new object();

        #region TBaseProperty<PwdRequest> Members

        public override string TagName
        {
            get { return "PwdRequests"; }
        }

        #endregion

        public static PwdRequests Parse(XElement e)
        {
            lock (__locker)
            {
                PwdRequests res = new PwdRequests();

                XElement Send = e.Element("Send");
                // A missing Send or Receive child leaves that list empty.
                if (Send != null)
                    foreach (XElement p in Send.Elements("PwdRequest"))
                        res.Send.Add(PwdRequest.Parse(p));

                XElement Receive = e.Element("Receive");
                if (Receive != null)
                    foreach (XElement p in Receive.Elements("PwdRequest"))
                        res.Receive.Add(PwdRequest.Parse(p));
                return res;
            }
        }
    }
}
