/*
 * Keeps one process-wide store of the application's data collections in memory and persists them
 * to a single XML file, with a backup taken before each write and a check that the written file
 * parses. The constructor loads the file if it exists and otherwise starts with empty collections.
 * Save copies the current file into the backup folder under a timestamped name, rewrites the file
 * and re-parses it; on failure it copies the backup back and reloads, and on success it prunes old
 * backups. Load parses the file as a test before applying it and falls back to the newest backup
 * if that test fails. File work in these methods runs under one static lock, and the store file is
 * left read-only after each write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Windows;
using Shared;

namespace LocalStorage
{
    using Converter.Data;

    public class Storage
    {
        /// <summary>
        /// Stays null until CreateInstace runs, so Instance returns null before then.
        /// </summary>
        private static Storage __instance = null;
        /// <summary>
        /// Guards both singleton creation and the file work. Monitor locks are reentrant, so nested
        /// calls on the same thread, such as Save calling Load or Load calling loadFile, do not
        /// deadlock.
        /// </summary>
        private static object __locker = new object();

        // Root-element
        private XElement _root;
        private string _fileName;
        private string _path;

        // Folder for backups
        private string _backupFolder;
        // backup items
        private int _backupItemsCount;

        public static Storage Instance
        {
            get { return __instance; }
        }

        /// <summary>
        /// Only the first call's arguments take effect; later calls return the existing instance
        /// and ignore theirs.
        /// </summary>
        public static Storage CreateInstace(string fileName, string backupFolder, int backupItemsCount)
        {
            lock (__locker)
            {
                if (__instance == null)
                    __instance = new Storage(fileName, backupFolder, backupItemsCount);

                return __instance;
            }
        }

        /// <summary>
        /// Set by loadFile or initProperties. saveFile calls ToXElement on each of these except
        /// Service and Scripts without a null check, so they must be non-null before Save.
        /// </summary>
        public Converter.Data.Templates Templates { get; set; }
        public Converter.Data.Reports Reports { get; set; }
        public Converter.Data.PwdRequests PwdRequests { get; set; }
        public Converter.Data.PwdResponses PwdResponses { get; set; }
        public Converter.Data.Tickets Tickets { get; set; }
        public Converter.Data.PermissionOnEmptyRequests PermissionOnEmptyRequests { get; set; }
        public Converter.Data.PermissionOnEmptyResponses PermissionOnEmptyResponses { get; set; }
        /// <summary>
        /// Kept as raw XML rather than parsed. initProperties leaves it null, and saveFile then
        /// writes no Service element.
        /// </summary>
        public XElement Service { get; set; }
        public UserInformations UserInformations { get; set; }
        public Converter.Data.Scripts Scripts { get; set; }

        // конструктор
        private Storage(string fileName, string backupFolder, int backupItemsCount)
        {
            _fileName = fileName;
            _backupFolder = backupFolder;
            _backupItemsCount = backupItemsCount;
            _path = System.IO.Path.GetDirectoryName(_fileName);

            // With no file, the collections start empty and nothing is written to disk until Save
            // is called.
            if (File.Exists(_fileName))
                Load();
            else
                initProperties();
        }

        // Загрузить внутренее хранилище данных
        public void Load()
        {
            lock (__locker)
            {
                try
                {
                    // Throwing here sends a missing file into the catch below, so callers get an
                    // alert instead of an exception.
                    if (!File.Exists(_fileName))
                        throw new FileNotFoundException(String.Format("File not found \"{0}\"", _fileName));

                    // The file is first parsed into throwaway objects, so the live properties are
                    // replaced only once the whole file has parsed.
                    if (isSuccessLoadFile(_fileName))
                    {
                        // Открываем хранилище
                        loadFile(_fileName);
                    }
                    else
                    {
                        // Восстанавливаем данные и перегружаем объекты
                        var lastBackup = getLastBackup();
                        restore(lastBackup, _fileName);
                        MessageBox.Show("Файл храниища данных поврежден.\r\nДанные были восстановлены из последней резервной копии.\r\n\r\nОбратитесь к разработчикам.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Stop);
                        // Reloading through the same method validates the restored copy before the
                        // properties are replaced.
                        Load();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including the missing-file case and I/O errors during
                    // restore, is reported and swallowed, and the properties keep their previous
                    // values.
                    AlertManager.RaiseExternalException(this, ex);
                }
            }
        }

        // Сохранить внутренее хранилище данных
        public void Save()
        {
            lock (__locker)
            {
                if (File.Exists(_fileName))
                {
                    // Делаем бэкап
                    var backupedFile = backupFile(_fileName);
                    // Сохраняем изменения
                    saveFile(_fileName);
                    // Проверяем доступность данных в хранилище
                    if (!isSuccessLoadFile(_fileName))
                    {
                        // Восстанавливаем данные и перегружаем объекты
                        restore(backupedFile, _fileName);
                        MessageBox.Show("Ошибка сохранения внутреннего хранилища.\r\nДанные были восстановлены из последней резервной копии.\r\n\r\nОбратитесь к разработчикам.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Stop);
                        // Reloading makes the in-memory collections match the restored file on
                        // disk.
                        Load();
                    }
                    else
                    {
                        // Pruning happens only after a verified save, so the rollback copy
                        // survives a failed one.
                        removeOlderBackups();
                    }
                }
                else
                {
                    // Сохраняем изменения
                    saveFile(_fileName);
                    // Проверяем доступность данных в хранилище
                    if (!isSuccessLoadFile(_fileName))
                    {
                        // On a first save there is no earlier file to restore, so the unreadable
                        // file is removed, leaving no store file and the in-memory data unchanged.
                        if (File.Exists(_fileName))
                        {
                            // saveFile leaves the file read-only, and File.Delete fails on
                            // read-only files, so the attribute is cleared first.
                            File.SetAttributes(_fileName, FileAttributes.Normal);
                            File.Delete(_fileName);
                        }

                        MessageBox.Show("Ошибка сохранения внутреннего хранилища.\r\n\r\nОбратитесь к разработчикам.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
            }
        }

        // Удалить старые бэкапы
        private void removeOlderBackups()
        {
            var backupedFiles = getBackupedFiles().ToList();

            if (backupedFiles.Count > _backupItemsCount)
            {
                // Deletes the first Count minus limit entries of the list. For example, with 12
                // files and a limit of 10, i = 12 - 10 - 1 = 1, so j runs over 0 and 1 and leaves
                // 10 files.
                for (int i = (backupedFiles.Count - _backupItemsCount) - 1, j = 0; j <= i; j++)
                {
                    var fileName = Path.Combine(_backupFolder, backupedFiles[j]);
                    // Backups copied from the read-only store file carry that attribute, so it is
                    // cleared before deleting.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }
            }
        }
        // Имя последнего резервного копирования
        private string getLastBackup()
        {
            // Names have fixed-width digit fields, so string order matches creation order.
            var backupedFiles = getBackupedFiles().OrderBy(a => a).ToList();

            if (backupedFiles.Any())
            {
                return Path.Combine(_backupFolder, backupedFiles.Last());
            }

            return null;
        }
        // востановить из бэкапа
        private void restore(string backup, string current)
        {
            // The read-only flag is cleared so the current file can be deleted, and it is set
            // again once the copy is in place.
            File.SetAttributes(current, FileAttributes.Normal);
            File.Delete(current);
            File.Copy(backup, current);
            File.SetAttributes(current, FileAttributes.ReadOnly);
        }
        // создать копию файла
        private string backupFile(string fileName)
        {
            var destiny = getNewFileName();
            File.Copy(fileName, destiny);
            // This marks the store file itself read-only, not the copy; saveFile clears the flag
            // again before it deletes the file.
            File.SetAttributes(fileName, FileAttributes.ReadOnly);
            return destiny;
        }
        // Новое имя для файла
        private string getNewFileName()
        {
            // The time is captured once so every retry uses the same second. If the _0000 name
            // already exists for that second, the loop tries _0001, then _0002, and so on.
            var now = DateTime.Now;
            var backupedFiles = getBackupedFiles();

            int counter = 0;
            var newFileName = generateNewFileName(now, counter);

            // Both sides are bare file names, so the comparison works; the folder path is joined
            // only at the end.
            while (backupedFiles.Contains(newFileName))
            {
                newFileName = generateNewFileName(now, ++counter);
            }

            return Path.Combine(_backupFolder, newFileName);
        }

        // Получить коллекцию бекапированных файлов
        private IEnumerable<string> getBackupedFiles()
        {
            // The directory is listed once per call. The Where and Select are deferred, so each
            // enumeration, including every Contains in getNewFileName, re-filters that same
            // snapshot. Files that do not match the prefix and extension are ignored by pruning
            // and restore.
            var allFiles = Directory.GetFiles(_backupFolder);
            var backupedFiles = allFiles.Where(a => Path.GetFileName(a).StartsWith("LocalStorage") && Path.GetFileName(a).EndsWith(".xml"));
            var backupedFilesNames = backupedFiles.Select(fileName => Path.GetFileName(fileName));

            return backupedFilesNames;
        }
        // Сгенерировать новое имя файла хранилища
        private string generateNewFileName(DateTime now, int cnt)
        {
            // The year and counter are padded to four digits and the other parts to two, so names
            // sort correctly; a counter above 9999 would widen the name.
            return String.Format(
                "LocalStorage_{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}_{6:D4}.xml",
                now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, cnt
                );
        }

        /// <summary>
        /// Gives every collection a fresh empty instance so Save can serialize them; Service is
        /// left untouched.
        /// </summary>
        private void initProperties()
        {
            lock (__locker)
            {
                Templates = new Converter.Data.Templates();
                Reports = new Converter.Data.Reports();
                PwdRequests = new Converter.Data.PwdRequests();
                PwdResponses = new Converter.Data.PwdResponses();
                Tickets = new Converter.Data.Tickets();
                UserInformations = new Converter.Data.UserInformations();
                Scripts = new Converter.Data.Scripts();
                PermissionOnEmptyRequests = new Converter.Data.PermissionOnEmptyRequests();
                PermissionOnEmptyResponses = new Converter.Data.PermissionOnEmptyResponses();
            }
        }

        // Загрузить файл хранилища
        private void loadFile(string fileName)
        {
            lock (__locker)
            {
                // Read as UTF-8, the same encoding saveFile writes.
                using (var fstream = File.OpenRead(fileName))
                using (var reader = new StreamReader(fstream, Encoding.UTF8))
                {
                    _root = XElement.Parse(reader.ReadToEnd());
                }

                var templates = _root.Element("Templates");
                // A missing section becomes an empty collection rather than null, so a later
                // saveFile can serialize it.
                Templates = templates == null ? new Converter.Data.Templates() : Converter.Data.Templates.Parse(templates);

                var reports = _root.Element("Reports");
                Reports = reports == null ? new Converter.Data.Reports() : Converter.Data.Reports.Parse(reports);

                var pwdRequests = _root.Element("PwdRequests");
                PwdRequests = pwdRequests == null ? new Converter.Data.PwdRequests() : Converter.Data.PwdRequests.Parse(pwdRequests);

                var pwdResponses = _root.Element("PwdResponses");
                PwdResponses = pwdResponses == null ? new Converter.Data.PwdResponses() : Converter.Data.PwdResponses.Parse(pwdResponses);

                var tickets = _root.Element("Tickets");
                Tickets = tickets == null ? new Converter.Data.Tickets() : Converter.Data.Tickets.Parse(tickets);

                var permissionOnEmptyRequests = _root.Element("PermissionOnEmptyRequests");
                PermissionOnEmptyRequests = permissionOnEmptyRequests == null ? new Converter.Data.PermissionOnEmptyRequests() : Converter.Data.PermissionOnEmptyRequests.Parse(permissionOnEmptyRequests);

                var permissionOnEmptyResponses = _root.Element("PermissionOnEmptyResponses");
                PermissionOnEmptyResponses = permissionOnEmptyResponses == null ? new Converter.Data.PermissionOnEmptyResponses() : Converter.Data.PermissionOnEmptyResponses.Parse(permissionOnEmptyResponses);

                var userInformations = _root.Element("UserInformations");
                UserInformations = userInformations == null ? new Converter.Data.UserInformations() : Converter.Data.UserInformations.Parse(userInformations);

                var service = _root.Element("Service");
                // Service is assigned only when the element exists, so without one it keeps its
                // previous value.
                if (service != null)
                    Service = service;

                var scripts = _root.Element("Scripts");
                Scripts = scripts == null ? new Converter.Data.Scripts() : Converter.Data.Scripts.Parse(scripts);
            }
        }

        // Проверка коректности загрузки
        private bool isSuccessLoadFile(string fileName)
        {
            lock (__locker)
            {
                // The parsed objects are discarded; the only result is whether any parse step
                // throws.
                bool result = true;

                try
                {
                    // Открываем хранилище
                    XElement root = XElement.Parse(Converter.Utils.ReadFile(fileName));

                    var templates = root.Element("Templates") == null ? new Converter.Data.Templates() : Converter.Data.Templates.Parse(root.Element("Templates"));
                    var reports = root.Element("Reports") == null ? new Converter.Data.Reports() : Converter.Data.Reports.Parse(root.Element("Reports"));
                    var pwdRequests = root.Element("PwdRequests") == null ? new Converter.Data.PwdRequests() : Converter.Data.PwdRequests.Parse(root.Element("PwdRequests"));
                    var pwdResponses = root.Element("PwdResponses") == null ? new Converter.Data.PwdResponses() : Converter.Data.PwdResponses.Parse(root.Element("PwdResponses"));
                    var tickets = root.Element("Tickets") == null ? new Converter.Data.Tickets() : Converter.Data.Tickets.Parse(root.Element("Tickets"));
                    var permissionOnEmptyRequests = root.Element("PermissionOnEmptyRequests") == null ? new Converter.Data.PermissionOnEmptyRequests() : Converter.Data.PermissionOnEmptyRequests.Parse(root.Element("PermissionOnEmptyRequests"));
                    var permissionOnEmptyResponses = root.Element("PermissionOnEmptyResponses") == null ? new Converter.Data.PermissionOnEmptyResponses() : Converter.Data.PermissionOnEmptyResponses.Parse(root.Element("PermissionOnEmptyResponses"));
                    var userInformations = root.Element("UserInformations") == null ? new Converter.Data.UserInformations() : Converter.Data.UserInformations.Parse(root.Element("UserInformations"));
                    var scripts = root.Element("Scripts") == null ? new Converter.Data.Scripts() : Converter.Data.Scripts.Parse(root.Element("Scripts"));
                }
                catch (Exception ex)
                {
                    // A parse failure is reported and turned into false, and the caller then
                    // decides whether to restore.
                    AlertManager.RaiseExternalException(this, ex);
                    result = false;
                }

                return result;
            }
        }

        // Сохранить файл хранилища
        private void saveFile(string fileName)
        {
            lock (__locker)
            {
                // Удаляем старый файл
                if (File.Exists(fileName))
                {
                    // The old file is deleted because File.OpenWrite does not truncate; otherwise
                    // bytes from a longer previous file would trail the new XML.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }

                using (var fstream = File.OpenWrite(fileName))
                using (var writer = new StreamWriter(fstream, Encoding.UTF8))
                {
                    // The root element's name is never checked on load; only the child element
                    // names matter.
                    var root = new XElement("Root");
                    root.Add(Templates.ToXElement());
                    root.Add(Reports.ToXElement());
                    root.Add(PwdRequests.ToXElement());
                    root.Add(PwdResponses.ToXElement());
                    root.Add(Tickets.ToXElement());
                    root.Add(UserInformations.ToXElement());
                    root.Add(PermissionOnEmptyRequests.ToXElement());
                    root.Add(PermissionOnEmptyResponses.ToXElement());

                    if (Service != null)
                    {
                        // The string round-trip adds a detached copy, so the Service element held
                        // in the property is not attached to this new tree.
                        root.Add(XElement.Parse(Service.ToString()));
                    }

                    // Unlike the collections above, Scripts is checked for null before being
                    // written.
                    if (Scripts != null)
                    {
                        root.Add(Scripts.ToXElement());
                    }

                    writer.Write(root.ToString());
                }

                // Set after the using blocks have closed the stream, so the finished file is what
                // becomes read-only.
                File.SetAttributes(fileName, FileAttributes.ReadOnly);
            }
        }
    }
}
