namespace MonitoringInput.ExternalData
{
    /// <summary>
    /// The superior organisation that reports, requests and tickets are addressed to.
    /// </summary>
    public class UpLevelUser : BaseUser
    {
        private static readonly object __locker = new object();
        private static UpLevelUser __instance;

        public override string RootName
        {
            get { return "UpLevelUser"; }
        }

        public static UpLevelUser Instance
        {
            get
            {
                lock (__locker)
                    return __instance ??= Load<UpLevelUser>();
            }
        }
    }
}
