/*
 * Collects Report items under the "Reports" tag in the Send and Receive lists inherited from
 * TBaseProperty, and Parse rebuilds both lists from the matching child sections.
 */
using System;
using System.Xml.Linq;
using System.Windows.Controls;

namespace Converter.Data
{
    public class Reports : TBaseProperty<Report>
    {
        private static object __locker = new object();

        public override string TagName => "Reports";


        public Reports()
        {
        }

        /// <summary>
        /// A missing Send or Receive section leaves that list empty. Each Report child goes through
        /// Report.Parse, so one malformed entry makes the whole call throw.
        /// </summary>
        public static new Reports Parse(XElement e)
        {
            lock (__locker)
            {
                Reports result = new Reports();
                if (e.Element("Send") != null)
                {
                    foreach (var item in e.Element("Send").Elements("Report"))
                        result.Send.Add(Report.Parse(item));
                }
                if (e.Element("Receive") != null)
                {
                    foreach (var item in e.Element("Receive").Elements("Report"))
                        result.Receive.Add(Report.Parse(item));
                }
                return result;
            }
        }
    }
}
