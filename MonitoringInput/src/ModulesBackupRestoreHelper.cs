using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace MonitoringInput
{
    /// <summary>
    /// Копии модулей программы (exe, dll, config, pdb рядом с exe) по версиям для отката
    /// к предыдущей версии. Каждая версия хранится в папке с именем версии.
    /// </summary>
    public class ModulesBackupRestoreHelper
    {
        private static object __locker = new object();
        private static ModulesBackupRestoreHelper __instance;
        private static readonly string[] __moduleExtensions = { ".exe", ".dll", ".config", ".pdb" };

        private readonly string _programFolder;
        private readonly string _storeFolder;

        public static ModulesBackupRestoreHelper Instance
        {
            get
            {
                lock (__locker)
                    return __instance ??= new ModulesBackupRestoreHelper(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(ConfigHelper.BackupFolder, "Modules"));
            }
        }

        /// <summary>
        /// Modules of programFolder, stored versions in storeFolder (Instance: the folder of the
        /// running program and BackupFolder\Modules).
        /// </summary>
        public ModulesBackupRestoreHelper(string programFolder, string storeFolder)
        {
            _programFolder = programFolder;
            _storeFolder = storeFolder;
        }

        public bool ContainsVersion(Version v)
        {
            return Directory.Exists(getVersionFolder(v));
        }

        /// <summary>
        /// Copies the modules into a temporary folder first and renames it at the end, so a copy
        /// broken off half way is never taken for a stored version.
        /// </summary>
        public void BackupCurrentVersion(Version v)
        {
            lock (__locker)
            {
                string target = getVersionFolder(v);
                string temp = target + ".tmp";
                if (Directory.Exists(temp)) Directory.Delete(temp, true);
                Directory.CreateDirectory(temp);
                foreach (string file in getModuleFiles(_programFolder))
                    File.Copy(file, Path.Combine(temp, Path.GetFileName(file)));
                Directory.Move(temp, target);
            }
        }

        /// <summary>
        /// Stored versions in ascending order.
        /// </summary>
        public IEnumerable<Version> GetStoredVersions()
        {
            if (!Directory.Exists(_storeFolder)) return new Version[0];
            return Directory.GetDirectories(_storeFolder)
                            .Select(a => Version.TryParse(Path.GetFileName(a), out Version v) ? v : null)
                            .Where(a => a != null)
                            .OrderBy(a => a)
                            .ToList();
        }

        /// <summary>
        /// Puts the stored modules of the version in place, then starts the restored program and
        /// ends this one; the new instance waits for this one to release the mutex.
        /// </summary>
        public void RestoreVersion(Version v)
        {
            lock (__locker)
            {
                RestoreModules(v);
                Process.Start(Assembly.GetEntryAssembly().Location);
                shutdown();
            }
        }

        private static void shutdown()
        {
            EntryPointHelper.IsIgnoreQuestionOnExit = true;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Running modules cannot be overwritten but can be moved on the same disk: the stored
        /// ones are first copied beside the program, then the current ones are moved to a folder
        /// that clearFolder.xml names, for the restored version to delete at its next start.
        /// </summary>
        public void RestoreModules(Version v)
        {
            string source = getVersionFolder(v);
            if (!Directory.Exists(source))
                throw new DirectoryNotFoundException(String.Format("Не найдена сохраненная версия программы \"{0}\"", v));

            string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            string staging = Path.Combine(_programFolder, "restore_" + stamp);
            string removeFolder = Path.Combine(_programFolder, "remove_" + stamp);
            Directory.CreateDirectory(staging);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(staging, Path.GetFileName(file)));

            Directory.CreateDirectory(removeFolder);
            foreach (string file in getModuleFiles(_programFolder))
                File.Move(file, Path.Combine(removeFolder, Path.GetFileName(file)));
            foreach (string file in Directory.GetFiles(staging))
                File.Move(file, Path.Combine(_programFolder, Path.GetFileName(file)));
            Directory.Delete(staging);

            new XElement("ClearFolder", new XAttribute("FolderToRemove", removeFolder)).Save(Path.Combine(_programFolder, "clearFolder.xml"));
        }

        private string getVersionFolder(Version v)
        {
            return Path.Combine(_storeFolder, v.ToString());
        }

        private static IEnumerable<string> getModuleFiles(string folder)
        {
            return Directory.GetFiles(folder).Where(a => __moduleExtensions.Contains(Path.GetExtension(a).ToLower())).ToList();
        }
    }
}
