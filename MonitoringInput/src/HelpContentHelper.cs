/*
 * Reads Help.config from the directory of the executing assembly and picks the first HelpItems
 * group whose AppLevelCode equals the current user's level name. Each HelpItem entry in that group
 * becomes an item with its file path resolved against the same directory. GetHelpItems returns
 * null when the file or the group is missing or when any error occurs (errors are logged).
 * Otherwise it returns a list, which can be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml.Linq;
using Converter;
using System.Windows.Documents;
using MonitoringInput.ExternalData;
using Shared.Base;

namespace MonitoringInput
{
    public static class HelpContentHelper
    {
        private static object __locker = new object();
        public const string HELP_CONFIG_FILE_NAME = "Help.config";

        /// <summary>
        /// Path resolution depends on where the executing assembly is loaded from, not on the
        /// working directory.
        /// </summary>
        public static string GetAssemblyPath()
        {
            lock (__locker)
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        public static IEnumerable<HelpItem> GetHelpItems()
        {
            // GetAssemblyPath takes this same lock again inside it; Monitor locks are reentrant,
            // so the nested call does not deadlock.
            lock (__locker)
            {
                try
                {
                    string strSrcConTree = Path.Combine(GetAssemblyPath(), HELP_CONFIG_FILE_NAME);
                    if (!File.Exists(strSrcConTree))
                    {
                        return null;
                    }

                    var xConfigFile = XElement.Parse(Converter.Utils.ReadFile(strSrcConTree));
                    // Compares against the enum's name, for example "Top", case-sensitively. A
                    // group without AppLevelCode throws, and the catch below turns that into null.
                    var xHelpItems = xConfigFile.Elements("HelpItems")
                                                .Where(item => item.Attribute("AppLevelCode").Value == CurrentUser.Instance.AppLevel.ToString())
                                                .FirstOrDefault();

                    if (xHelpItems == null)
                        return null;

                    var result = new List<HelpItem>();
                    foreach (var xItem in xHelpItems.Elements("HelpItem"))
                        result.Add(HelpItem.Parse(xItem));

                    return result;
                }
                catch(Exception ex)
                {
                    Logger.Instance.Save(ex);
                    return null;
                }
            }
        }
    }

    public class HelpItem : BasePropertyChanged
    {
        private static object __locker = new object();

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _fileName;

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// A missing Name or FileName attribute throws NullReferenceException. Path.Combine returns
        /// an absolute FileName unchanged and roots a relative one beside the assembly.
        /// </summary>
        public static HelpItem Parse(XElement e)
        {
            lock (__locker)
            {
                return new HelpItem()
                {
                    Name = e.Attribute("Name").Value,
                    FileName = Path.Combine(HelpContentHelper.GetAssemblyPath(), e.Attribute("FileName").Value)
                };
            }
        }
    }


}
