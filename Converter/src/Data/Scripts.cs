/*
 * Holds update scripts in the Send and Receive lists inherited from TBaseProperty, written under
 * the "Scripts" tag.
 */
using System;
using System.Xml.Linq;
using System.Windows.Controls;

namespace Converter.Data
{
    /// <summary>
    /// Класс-коллекция "Скрипты обновления"
    /// </summary>
    public class Scripts : TBaseProperty<Script>
    {
        private static object __locker = new object();

        public override string TagName => "Scripts";


        public Scripts()
        {
        }

        /// <summary>
        /// Works like Reports.Parse: each Script child of a Send or Receive section goes through
        /// Script.Parse, and a missing section leaves its list empty.
        /// </summary>
        public static new Scripts Parse(XElement e)
        {
            lock (__locker)
            {
                Scripts result = new Scripts();
                if (e.Element("Send") != null)
                {
                    foreach (var item in e.Element("Send").Elements("Script"))
                        result.Send.Add(Script.Parse(item));
                }
                if (e.Element("Receive") != null)
                {
                    foreach (var item in e.Element("Receive").Elements("Script"))
                        result.Receive.Add(Script.Parse(item));
                }
                return result;
            }
        }
    }
}
