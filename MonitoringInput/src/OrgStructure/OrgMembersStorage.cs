using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter.Data;

namespace MonitoringInput.OrgStructure
{
    /// <summary>
    /// Contact persons of the subordinate organisations, gathered from the OrgMembers sections of
    /// the reports in ConfigHelper.ReportFolder: every distinct version an organisation has sent,
    /// so that its history can be shown.
    /// </summary>
    public class OrgMembersStorage
    {
        static OrgMembersStorage _instance;

        public static OrgMembersStorage Instance
        {
            get { return _instance ?? (_instance = new OrgMembersStorage()); }
        }

        /// <summary>
        /// Read again on every call, so newly received reports are seen.
        /// </summary>
        public List<OrgMembersStorageItem> OrgMembersStorageItemList
        {
            get
            {
                var result = new List<OrgMembersStorageItem>();
                foreach (var fileName in Directory.GetFiles(ConfigHelper.ReportFolder, "*.rptm"))
                {
                    var root = XElement.Parse(Converter.Utils.ReadFile(fileName));
                    var sender = root.Element("SendingData")?.Element("Sender");
                    var code = (string)sender?.Attribute("Code");
                    if (string.IsNullOrEmpty(code) || root.Element("OrgMembers") == null) continue;

                    var item = result.FirstOrDefault(a => a.Code.ToLower() == code.ToLower());
                    if (item == null) result.Add(item = new OrgMembersStorageItem { Code = code });
                    foreach (var orgMember in OrgMember.Parse(root.Element("OrgMembers").Elements("OrgMember")))
                        if (!item.OrgMembers.Any(a => a.EqualsEx(orgMember))) item.OrgMembers.Add(orgMember);
                }
                return result;
            }
        }
    }

    public class OrgMembersStorageItem
    {
        public string Code { get; set; }

        public List<OrgMember> OrgMembers { get; private set; }

        public OrgMembersStorageItem()
        {
            OrgMembers = new List<OrgMember>();
        }
    }
}
