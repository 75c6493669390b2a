using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MonitoringInput.Distribute;

namespace MonitoringInput
{
    public static partial class ConfigHelper
    {
        /// <summary>
        /// The recipients of the distribution file (rebuilt from the tree on every start), each
        /// with its upload folder.
        /// </summary>
        public static IEnumerable<Member> DistributeMembers
        {
            get
            {
                return XElement.Parse(Converter.Utils.ReadFile(DistributionFullFileName)).Elements("Member")
                    .Select(e => Member.Parse(e, null)).ToList();
            }
        }
    }
}
