using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using MonitoringInput.Classes;
using Shared.Utils;

namespace MonitoringInput
{
    /// <summary>
    /// Резервное копирование рабочих данных (шаблоны, отчеты, архив, системные файлы с деревом
    /// организаций и локальным хранилищем) в файл .mzip и восстановление из него;
    /// расписание автоматического резервного копирования.
    /// </summary>
    public class BackupRestoreHelper
    {
        private static object __locker = new object();
        private static BackupRestoreHelper __instance;

        public const string BACKUP_EXTENSION = ".mzip";
        // The part at the root of every backup that lists the folders it holds; a file without it
        // is not a backup.
        private const string BACKUP_INFO_FILE_NAME = "backup.xml";
        private const string CONFIG_FILE_NAME = "BackupSchedule.xml";

        public static BackupRestoreHelper Instance
        {
            get
            {
                lock (__locker)
                    return __instance ??= new BackupRestoreHelper();
            }
        }

        private BackupRestoreHelper()
        {
            string configFileName = getConfigFileName();
            if (File.Exists(configFileName))
                Schedule = SerializeHelper.Deserialize<Schedule>(Converter.Utils.ReadFile(configFileName));
        }

        /// <summary>
        /// Расписание автоматического резервного копирования (null - не задано)
        /// </summary>
        public Schedule Schedule { get; set; }

        /// <summary>
        /// Time of the newest backup in the backup folder (null if there is none).
        /// </summary>
        public DateTime? LastBackupExecuted
        {
            get
            {
                if (!Directory.Exists(ConfigHelper.BackupFolder)) return null;
                return Directory.GetFiles(ConfigHelper.BackupFolder, "*" + BACKUP_EXTENSION)
                                .Select(a => (DateTime?)File.GetLastWriteTime(a))
                                .Max();
            }
        }

        /// <summary>
        /// The schedule is on and, measured from the last backup: every start; the first start
        /// of a day; or at least Day days have passed.
        /// </summary>
        public bool IsNeedBackup
        {
            get
            {
                if (Schedule == null || !Schedule.IsOn || Schedule.ScheduleItem == null) return false;
                DateTime? last = LastBackupExecuted;
                if (last == null) return true;
                switch (Schedule.ScheduleItem.RunAt)
                {
                    case ScheduleEnum.EveryStart:
                        return true;
                    case ScheduleEnum.EveryFirstDay:
                        return last.Value.Date < DateTime.Today;
                    case ScheduleEnum.Interval:
                        return (DateTime.Today - last.Value.Date).TotalDays >= Schedule.ScheduleItem.Day;
                    default:
                        return false;
                }
            }
        }

        public void SaveConfig()
        {
            lock (__locker)
            {
                Directory.CreateDirectory(ConfigHelper.BackupFolder);
                Converter.Utils.WriteFile(getConfigFileName(), SerializeHelper.Serialize(Schedule));
            }
        }

        /// <summary>
        /// The name of today's first backup; its existence means a backup was made today.
        /// </summary>
        public string GenerateBackupFileName()
        {
            return Path.Combine(ConfigHelper.BackupFolder, String.Format("Backup_{0:yyyyMMdd}{1}", DateTime.Today, BACKUP_EXTENSION));
        }

        /// <summary>
        /// Packs the working data into fileName, or without it into a new file of the backup
        /// folder (a backup already there is never overwritten). Returns the backup's full name.
        /// </summary>
        public string MakeBackup(string fileName = null, bool isShowProgress = true)
        {
            return run(() => makeBackup(fileName), isShowProgress);
        }

        /// <summary>
        /// Puts every folder held in the backup back as it was then: files made since are
        /// removed, changed and deleted ones come back. Returns false if the file is not a backup.
        /// </summary>
        public bool MakeRestore(string fileName, bool isShowProgress)
        {
            return run(() => makeRestore(fileName), isShowProgress);
        }

        private static T run<T>(Func<T> work, bool isShowProgress)
        {
            lock (__locker)
                return isShowProgress ? showProgress(work) : work();
        }

        // Apart from run, so that work without progress never loads the WPF cursor types.
        private static T showProgress<T>(Func<T> work)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                return work();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private string makeBackup(string fileName)
        {
            if (fileName == null)
            {
                Directory.CreateDirectory(ConfigHelper.BackupFolder);
                fileName = GenerateBackupFileName();
                string name = Path.GetFileNameWithoutExtension(fileName);
                for (int i = 2; File.Exists(fileName); i++)
                    fileName = Path.Combine(ConfigHelper.BackupFolder, String.Format("{0}_{1}{2}", name, i, BACKUP_EXTENSION));
            }
            else if (File.Exists(fileName))
                File.Delete(fileName);

            Dictionary<string, string> folders = getDataFolders();
            string tempFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                string infoFileName = Path.Combine(tempFolder, BACKUP_INFO_FILE_NAME);
                new XElement("Backup", new XAttribute("Created", DateTime.Now),
                             folders.Keys.Select(a => new XElement("Folder", new XAttribute("Name", a)))).Save(infoFileName);
                Zip.Zip.ZipFile(infoFileName, fileName, String.Empty);
                foreach (var folder in folders.Where(a => Directory.Exists(a.Value)))
                    Zip.Zip.ZipFiles(folder.Value, fileName, folder.Key);
            }
            finally
            {
                Directory.Delete(tempFolder, true);
            }
            return fileName;
        }

        private bool makeRestore(string fileName)
        {
            string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Zip.Zip.Unzip(fileName, tempFolder);
                string infoFileName = Path.Combine(tempFolder, BACKUP_INFO_FILE_NAME);
                if (!File.Exists(infoFileName)) return false;

                Dictionary<string, string> folders = getDataFolders();
                foreach (var name in XElement.Load(infoFileName).Elements("Folder").Select(a => a.Attribute("Name").Value))
                {
                    string target = folders[name];
                    if (Directory.Exists(target)) clearFolder(target);
                    copyFolder(Path.Combine(tempFolder, name), target);
                }
                return true;
            }
            finally
            {
                if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);
            }
        }

        /// <summary>
        /// The working data folders by the name they have inside a backup.
        /// </summary>
        private static Dictionary<string, string> getDataFolders()
        {
            return new Dictionary<string, string>
            {
                { "Templates", ConfigHelper.TemplateFolder },
                { "Reports", ConfigHelper.ReportFolder },
                { "Arc", ConfigHelper.ArcFolderRoot },
                { "System", ConfigHelper.SystemFolder }
            };
        }

        private static string getConfigFileName()
        {
            return Path.Combine(ConfigHelper.BackupFolder, CONFIG_FILE_NAME);
        }

        // Read-only files (the local storage keeps its file read-only) are cleared too.
        private static void clearFolder(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                ConfigHelper.DeleteFile(file);
            foreach (string dir in Directory.GetDirectories(folder))
                Directory.Delete(dir, true);
        }

        private static void copyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            if (!Directory.Exists(source)) return;
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(source))
                copyFolder(dir, Path.Combine(target, Path.GetFileName(dir)));
        }
    }
}
