using System.Collections.Generic;
using System.IO;
using MonitoringInput.Distribute;

namespace MonitoringInput.ExternalData
{
    /// <summary>
    /// The organisation this installation works as.
    /// </summary>
    public class CurrentUser : BaseUser
    {
        private static readonly object __locker = new object();
        private static CurrentUser __instance;

        public override string RootName
        {
            get { return "CurrentUser"; }
        }

        public static CurrentUser Instance
        {
            get
            {
                lock (__locker)
                    return __instance ??= Load<CurrentUser>();
            }
        }

        /// <summary>
        /// The organisations below this one in the working tree: its children, with the children of
        /// transit nodes in their place; removed ones left out.
        /// </summary>
        public IEnumerable<Member> ChildrenListWithUnderTransit
        {
            get { return Member.GetRecipients(Member.LoadCollection(), Code); }
        }

        /// <summary>
        /// False until a user has been saved, that is on the first start.
        /// </summary>
        public static bool IsStorageFileExist
        {
            get { return File.Exists(ConfigHelper.UserStorageFileName); }
        }
    }
}
