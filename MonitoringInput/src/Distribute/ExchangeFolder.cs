using System.IO;

namespace MonitoringInput.Distribute
{
    /// <summary>
    /// Exchange folder of a member: a sub-folder named Name (the member's code) under a root folder
    /// of the configuration.
    /// </summary>
    public abstract class ExchangeFolder
    {
        public string Name { get; set; }

        protected abstract string RootFolder { get; }

        /// <summary>
        /// Full path of the folder; a missing folder is created, so files can be written into it.
        /// </summary>
        public string FullName
        {
            get
            {
                string path = Path.Combine(RootFolder, Name);
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>
    /// Folder of the files sent to the member, under the outgoing folder of the level below.
    /// </summary>
    public class UploadFolder : ExchangeFolder
    {
        protected override string RootFolder { get { return ConfigHelper.OutgoingDownLevelFolder; } }
    }

    /// <summary>
    /// Folder of the files received from the member, under the incoming root.
    /// </summary>
    public class DownloadFolder : ExchangeFolder
    {
        protected override string RootFolder { get { return ConfigHelper.IncomingRootFolder; } }
    }
}
