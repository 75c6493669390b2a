using System;
using System.Configuration;
using System.IO;
using System.Linq;
using MonitoringInput.ExternalData;

namespace MonitoringInput
{
    /// <summary>
    /// The program's configuration: the appSettings of App.config. Every folder is a name under
    /// one data root (DataRoot, itself relative to the program folder); an absolute value is
    /// taken as it is. The system files have fixed names in SystemFolder.
    /// </summary>
    public static partial class ConfigHelper
    {
        private static string _dataRoot;

        private static readonly string ProgramFolder = Path.GetDirectoryName(typeof(ConfigHelper).Assembly.Location);

        public static string MonitoringInputApp = get("MonitoringInputApp", "MonitoringInput");

        #region Folders

        /// <summary>
        /// Setting the root places every folder of the layout under it again.
        /// </summary>
        public static string DataRoot
        {
            get { return _dataRoot; }
            set
            {
                _dataRoot = Path.Combine(ProgramFolder, value);
                SystemFolder = folder(_dataRoot, "SystemFolder", "System");
                TemplateFolder = folder(_dataRoot, "TemplateFolder", "Templates");
                ReportFolder = folder(_dataRoot, "ReportFolder", "Reports");
                ArcFolderRoot = folder(_dataRoot, "ArcFolderRoot", "Archive");
                IncomingRootFolder = folder(_dataRoot, "IncomingRootFolder", "Incoming");
                OutgoingRootFolder = folder(_dataRoot, "OutgoingRootFolder", "Outgoing");
                OutgoingUpLevelFolder = folder(OutgoingRootFolder, "OutgoingUpLevelFolder", "UpLevel");
                OutgoingDownLevelFolder = folder(OutgoingRootFolder, "OutgoingDownLevelFolder", "DownLevel");
                BackupFolder = folder(_dataRoot, "BackupFolder", "Backup");
                SourceFolder = folder(_dataRoot, "SourceFolder", "Source");
            }
        }

        /// <summary>
        /// Tree, distribution list, contacts, dictionaries, users, settings and local storage.
        /// </summary>
        public static string SystemFolder { get; set; }
        public static string TemplateFolder { get; set; }
        public static string ReportFolder { get; set; }
        public static string ArcFolderRoot { get; set; }
        /// <summary>
        /// Watched for files that arrive from other organisations.
        /// </summary>
        public static string IncomingRootFolder { get; set; }
        public static string OutgoingRootFolder { get; set; }
        public static string OutgoingUpLevelFolder { get; set; }
        public static string OutgoingDownLevelFolder { get; set; }
        public static string BackupFolder { get; set; }
        /// <summary>
        /// Delivery of new templates (Templates), classifiers (CLS) and the initial tree (tree.xml).
        /// </summary>
        public static string SourceFolder { get; set; }

        public static string StorageBackupFolder { get { return Path.Combine(BackupFolder, "Storage"); } }

        #endregion

        #region Files

        public static string TreeFullFileName { get { return Path.Combine(SystemFolder, "tree.xml"); } }
        public static string InitTree { get { return Path.Combine(SourceFolder, "tree.xml"); } }
        public static string DistributionFullFileName { get { return Path.Combine(SystemFolder, "distribution.xml"); } }
        public static string OrgMembersFileName { get { return Path.Combine(SystemFolder, "orgmembers.xml"); } }
        public static string PeakLevelsFileName { get { return Path.Combine(SystemFolder, "PeakLevels.xml"); } }
        public static string UserStorageFileName { get { return Path.Combine(SystemFolder, "users.xml"); } }
        public static string SettingsFileName { get { return Path.Combine(SystemFolder, "settings.xml"); } }
        public static string StorageFileName { get { return Path.Combine(SystemFolder, "storage.xml"); } }
        public static string LogFileName { get { return Path.Combine(DataRoot, "MonitoringInput.log"); } }

        #endregion

        #region Identity and switches

        /// <summary>
        /// Sender of outgoing documents: the current organisation.
        /// </summary>
        public static string UserId { get { return CurrentUser.Instance.IdOrganization.ToString(); } }
        public static string UserName { get { return CurrentUser.Instance.OrganizationName; } }

        public static bool CanEditTree = bool.Parse(get("CanEditTree", "true"));
        public static bool CanChangeUser = bool.Parse(get("CanChangeUser", "true"));
        public static AppLevelEnum[] CanSelectAppLevels = get("CanSelectAppLevels", "Down,Middle,Top").Split(',')
            .Select(a => (AppLevelEnum)Enum.Parse(typeof(AppLevelEnum), a.Trim())).ToArray();
        /// <summary>
        /// Comma-separated kinds offered for contact phones and e-mails.
        /// </summary>
        public static string PhoneTypes = get("PhoneTypes", "Рабочий,Мобильный,Факс");
        public static string EmailTypes = get("EmailTypes", "Рабочий,Личный");
        public static int StorageBackupCount = int.Parse(get("StorageBackupCount", "10"));

        #endregion

        static ConfigHelper()
        {
            DataRoot = get("DataRoot", "Data");
        }

        private static string get(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        private static string folder(string root, string key, string defaultName)
        {
            return Path.Combine(root, get(key, defaultName));
        }

        #region Methods

        /// <summary>
        /// Creates every folder of the layout; false (and a log entry) when one cannot be made.
        /// </summary>
        public static bool InitFolders()
        {
            try
            {
                foreach (var f in new[] { SystemFolder, TemplateFolder, ReportFolder, ArcFolderRoot, IncomingRootFolder, OutgoingUpLevelFolder,
                                          OutgoingDownLevelFolder, BackupFolder, StorageBackupFolder })
                    Directory.CreateDirectory(f);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Save(ex);
                return false;
            }
        }

        /// <summary>
        /// A template of the source folder is new when TemplateFolder has no file of that name or
        /// one written at least a second earlier.
        /// </summary>
        public static bool IsExistsNewTemplates()
        {
            return newFiles(Path.Combine(SourceFolder, "Templates"), TemplateFolder).Any();
        }

        /// <summary>
        /// Copies the new templates into TemplateFolder; true when any was copied.
        /// </summary>
        public static bool CopySourceTemplates()
        {
            return copyNewFiles(Path.Combine(SourceFolder, "Templates"), TemplateFolder);
        }

        /// <summary>
        /// Copies new classifier files (such as PeakLevels.xml) into SystemFolder.
        /// </summary>
        public static bool CopySourceCLS()
        {
            return copyNewFiles(Path.Combine(SourceFolder, "CLS"), SystemFolder);
        }

        private static string[] newFiles(string sourceFolder, string targetFolder)
        {
            if (!Directory.Exists(sourceFolder))
                return new string[0];
            return Directory.GetFiles(sourceFolder).Where(f =>
            {
                var target = Path.Combine(targetFolder, Path.GetFileName(f));
                // Compared to the second, as file systems keep the times at different precisions.
                return !File.Exists(target) || (File.GetLastWriteTime(f) - File.GetLastWriteTime(target)).TotalSeconds >= 1;
            }).ToArray();
        }

        private static bool copyNewFiles(string sourceFolder, string targetFolder)
        {
            var files = newFiles(sourceFolder, targetFolder);
            foreach (var f in files)
            {
                var target = Path.Combine(targetFolder, Path.GetFileName(f));
                CopyFile(f, target);
                File.SetLastWriteTime(target, File.GetLastWriteTime(f));
            }
            return files.Any();
        }

        /// <summary>
        /// Copies over the target, which may be read-only as saved files are: File.Copy cannot
        /// overwrite those.
        /// </summary>
        public static void CopyFile(string source, string target)
        {
            if (File.Exists(target))
                File.SetAttributes(target, FileAttributes.Normal);
            File.Copy(source, target, true);
        }

        /// <summary>
        /// Deletes the file if it is there, read-only or not.
        /// </summary>
        public static void DeleteFile(string fileName)
        {
            if (!File.Exists(fileName)) return;
            File.SetAttributes(fileName, FileAttributes.Normal);
            File.Delete(fileName);
        }

        #endregion
    }
}
