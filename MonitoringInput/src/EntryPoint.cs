/*
 * Starts the single-instance application and picks one of three startup paths. With no storage
 * file for the current user, it runs the settings wizard in first-run mode. When settings ask for
 * the wizard at start, it first replays incoming .mdata files into the member tree, oldest first,
 * then shows the wizard. Otherwise it prepares folders, the distribution file, backups, templates
 * and the organization tree, checks that the user's organization is still present, and runs the
 * start window for the user's level. The window factories in Main are shared by all paths, and the
 * named mutex is held for the whole run and released in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using MonitoringInput.ExternalData;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Documents;
using Winforms = System.Windows.Forms;
using System.Threading;
using MonitoringInput.Wizard.SettingsWizard;
using MonitoringInput.Start;
using Converter;
using Converter.Data;
using MonitoringInput.Wrappers;
using Shared;
using Shared.Base;
using Shared.Command;
using MonitoringInput.Distribute;

namespace MonitoringInput
{
    public class EntryPoint
    {
        /// <summary>
        /// Also names the system-wide mutex below, so every process started under this name
        /// competes for the same lock.
        /// </summary>
        public static string AppName = ConfigHelper.MonitoringInputApp;

        /// <summary>
        /// Main holds this lock for the whole message loop of both wizard paths, so any other code
        /// that locks it blocks until that loop ends.
        /// </summary>
        public static object MainLocker = new object();
        /// <summary>
        /// Created without initial ownership; the process owns it only after WaitOne below
        /// succeeds.
        /// </summary>
        static Mutex mutex = new Mutex(false, AppName);
        /// <summary>
        /// WPF windows and the dispatcher need a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        public static void Main(params string[] args)
        {
            // Waits up to ten seconds for a running instance to release the mutex, then exits
            // silently. That exit skips the finally block, so it never releases a mutex it did not
            // acquire.
            if (!mutex.WaitOne(TimeSpan.FromSeconds(10), false))
                    return;

            // Factories rather than windows, so only the window for the chosen level is built, and
            // only once that level is known. Each one creates the window, builds its view model
            // around it and attaches it.
            Dictionary<AppLevelEnum, Func<Window>> _winDictionary = new Dictionary<AppLevelEnum, Func<Window>>()
            {
                
                { AppLevelEnum.Down, () =>
                {
                    var w = new StartDownLevelWindow();
                    w.ViewModel = new StartDownLevelViewModel(w);
                    return w;
                } },
                
                { AppLevelEnum.Middle, () =>
                {
                    var w = new StartMiddleLevelWindow();
                    w.ViewModel = new StartMiddleLevelViewModel(w);
                    return w;
                } },
                
                { AppLevelEnum.Top, () =>
                {
                    var w = new StartTopLevelWindow();
                    w.ViewModel = new StartTopLevelViewModel(w);

                    return w;
                } }
            };

            try
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                var app = new Application();
                // Unhandled exceptions on the UI thread go to the handler below, which reports
                // them, logs them and shuts the application down.
                app.DispatcherUnhandledException += app_DispatcherUnhandledException;

                // First run: with no storage file for the current user, the wizard runs in
                // first-run mode (true flag).
                if (!CurrentUser.IsStorageFileExist)
                {
                    var settingsWindow = new SettingsWizardWindow();

                    // The wizard calls back with the chosen level. The wizard is only hidden while
                    // the level window runs modally, which keeps the message loop started for it
                    // alive. Closing it after ShowDialog returns lets app.Run finish.
                    SettingsWizardViewModel model = new SettingsWizardViewModel(settingsWindow, new Action<AppLevelEnum>(applevel =>
                    {
                        ConfigHelper.CopySourceTemplates();
                        ConfigHelper.CopySourceCLS();
                        settingsWindow.Hide();
                        var w = _winDictionary[applevel]();
                        w.ShowDialog();
                        settingsWindow.Close();
                    }), true);

                    settingsWindow.ViewModel = model;
                    lock (MainLocker)
                        app.Run(settingsWindow);
                }
                else if (Settings.IsFileExists && Settings.Instance.OnAppStart.Action == StartAppActionEnum.Settings)
                {
                    // Takes only top-level files in the incoming folder whose extension is exactly
                    // ".mdata"; the comparison is case-sensitive.
                    var incomingFiles = from f in System.IO.Directory.GetFiles(ConfigHelper.IncomingRootFolder, "*", System.IO.SearchOption.TopDirectoryOnly)
                                        where System.IO.Path.GetExtension(f) == ".mdata"
                                        select f;

                    if (incomingFiles.Any())
                    {
                        // Files are ordered by CreationDate ascending, so the oldest data reaches
                        // the member tree first. Each file is parsed once to read its date and
                        // parsed again below as a script.
                        var wrapers = from a in (from fileName in incomingFiles
                                                 select new { fileName, w = CommonWrapper.ParseFromFile(fileName) }).OrderBy(a => a.w.CreationDate)
                                      select a.w;

                        foreach (var _w in wrapers)
                        {
                            Converter.Data.Script sourceData = Script.ParseFromFile(_w.FullFileName);
                            // Merges each incoming script into the member tree under its own file
                            // name, one file at a time in date order.
                            Member.ChangeMembersTree(sourceData, _w.FullFileName, null, false, false, false, true);
                        }
                    }

                    // Local storage is set up before the wizard starts, so the wizard sees it.
                    EntryPointHelper.InitLocalStorage();

                    var settingsWindow = new SettingsWizardWindow();
                    // Same flow as the first-run wizard but in non-first-run mode (false flag),
                    // and the wizard view model unsubscribes before the level window opens.
                    SettingsWizardViewModel model = new SettingsWizardViewModel(settingsWindow, new Action<AppLevelEnum>(applevel =>
                    {
                        ConfigHelper.CopySourceTemplates();
                        ConfigHelper.CopySourceCLS();
                        settingsWindow.Hide();
                        var w = _winDictionary[applevel]();
                        settingsWindow.ViewModel.Unsubscriber();
                        w.ShowDialog();
                        settingsWindow.Close();
                    }), false);

                    settingsWindow.ViewModel = model;
                    lock (MainLocker)
                        app.Run(settingsWindow);
                }
                else
                {
                    // Normal start: if the folders cannot be created, the user is told to check
                    // the entered paths and the application never starts.
                    if (!ConfigHelper.InitFolders())
                    {
                        MessageBox.Show(string.Format("Ошибка создания каталогов. Убедитесь в корректности введенных путей."), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    
                    // The distribution file is rebuilt from the current member collection on every
                    // normal start.
                    Member.CreateDistributionFile(Member.LoadCollection());

                    // A failed backup is logged and reported, but startup continues. A null or
                    // empty file name means no backup notice is shown.
                    if (BackupRestoreHelper.Instance.IsNeedBackup)
                    {
                        try
                        {
                            string backFileName = BackupRestoreHelper.Instance.MakeBackup(null, true);
                            if (!string.IsNullOrEmpty(backFileName))
                                MessageBox.Show(string.Format("Выполнено резервное копирование данных.\r\n\r\nСформирован файл резервной копии \"{0}\"", backFileName), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Save(ex);
                            MessageBox.Show(string.Format("Произошла ошибка при выполнении резервного копирования данных: {0}", ex.Message), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }

                    // A second backup is made when new templates exist and no file with the
                    // generated backup name exists yet. This call is outside the inner try, so its
                    // errors reach the outer catch and end startup.
                    if(ConfigHelper.IsExistsNewTemplates() && !File.Exists(BackupRestoreHelper.Instance.GenerateBackupFileName()))
                        BackupRestoreHelper.Instance.MakeBackup(null, true);

                    // The result is kept so the templates-updated notice appears only after the
                    // tree steps have passed.
                    var copyTemplatesOperationSuccess = ConfigHelper.CopySourceTemplates();                    
                    var treeQuestion = false;
                    
                    // Tree merging happens only when an init tree file exists and the user's level
                    // is not Top.
                    if (File.Exists(ConfigHelper.InitTree) && CurrentUser.Instance.AppLevel != AppLevelEnum.Top)
                    {
                        // A user without a code cannot be matched to an organization. The next
                        // start is switched to settings, the shutdown flag is set, the user is
                        // asked to restart, and Main returns.
                        if (CurrentUser.Instance == null || (CurrentUser.Instance != null && string.IsNullOrEmpty(CurrentUser.Instance.Code)))
                        {
                            Settings.Instance.OnAppStart.Action = StartAppActionEnum.Settings;
                            Settings.Instance.Save();
                            EntryPointHelper.IsShutDown = true;

                            var msg = "Не настроены данные текущего пользователя.\r\nПерезапустите программу.";
                            Logger.Instance.Save(msg);
                            MessageBox.Show(msg, "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        var tWorkRootMember = Member.LoadCollection(ConfigHelper.InitTree);
                        // Looks for the user's own organization in the init tree by code, ignoring
                        // entries marked removed.
                        var tWorkMemberOwn = Member.Find(tWorkRootMember, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).FirstOrDefault();
                        
                        // The merge result decides whether the tree-updated notice and the
                        // organization checks run below.
                        if (tWorkMemberOwn != null)
                            treeQuestion = Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false);
                        else
                        {
                            //  Если такой организации нет -> то берем обновленное дерево
                            try
                            {
                                // The user's organization is not in the init tree, so the init
                                // tree is refreshed from the work tree before merging.
                                Member.TryUpdateInitTreeFromWorkTree();

                                treeQuestion = Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false);
                            }
                            catch (Exception ex)
                            {
                                // Any failure while refreshing or merging switches the next start
                                // to settings, sets the shutdown flag, and shows the message,
                                // inner message and stack trace before returning.
                                Settings.Instance.OnAppStart.Action = StartAppActionEnum.Settings;
                                Settings.Instance.Save();

                                EntryPointHelper.IsShutDown = true;

                                var msg = string.Format("В проццессе обновления дерева произошла ошибка:\r\n{0}\r\n\r\nInner Exception:\r\n{1}\r\n\r\nStackTrace\r\n:{2}", ex.Message, ex.InnerException == null ? "No" : ex.InnerException.Message, ex.StackTrace);
                                Logger.Instance.Save(msg);
                                MessageBox.Show(msg, "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                    }

                    // Stops startup if any step has set the shared shutdown flag.
                    if (EntryPointHelper.IsShutDown)
                        return;                   

                    if (copyTemplatesOperationSuccess)
                        MessageBox.Show("В системе были обновлены файлы шаблонов.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);

                    if (treeQuestion)
                    {
                        MessageBox.Show("В системе было обновлено дерево организаций.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
                        //  необходимо проверить, содержится ли в файле дерева организаций организация, которая соответствует текущему пользователю
                        var tRootMember = Member.LoadCollection();
                        // Re-reads the merged work tree and counts the user's non-removed
                        // organizations. Exactly one lets startup continue.
                        var membersOwn = Member.Find(tRootMember, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).ToList();
                        
                        // For example, two matches for the same code is treated as an error and
                        // ends startup without switching to settings.
                        if (membersOwn.Count > 1)
                        {
                            //  если подходящих организация несколько -> ошибка
                            var msg = string.Format("В дереве организаций с шифром \"{0}\" найдено организаций: {1}\r\n\r\nОбратитесь к разработчикам.", CurrentUser.Instance.Code, membersOwn.Count);
                            Logger.Instance.Save(msg);
                            MessageBox.Show(msg, "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // Zero matches means the organization was removed, so the next start opens
                        // settings.
                        if (membersOwn.Count == 0)
                        {
                            //  если подходящих организаций нет -> значит удалили. просто запускаем настройки
                            Settings.Instance.OnAppStart.Action = StartAppActionEnum.Settings;
                            Settings.Instance.Save();

                            var msg = string.Format("В дереве организаций с шифром \"{0}\" найдено организаций: {1}", CurrentUser.Instance.Code, membersOwn.Count);
                            Logger.Instance.Save(msg);
                            MessageBox.Show(msg, "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    // The level window becomes the main window; app.Run returns when it closes.
                    app.Run(_winDictionary[CurrentUser.Instance.AppLevel]());                    
                }
            }
            catch (Exception ex)
            {
                // Any startup exception is logged and shown with its stack trace. The exit
                // question flag is set before Shutdown so no confirmation is asked.
                Logger.Instance.Save(ex);
                MessageBox.Show(string.Format("Ошибка выполнения:{0}\r\nStackTrace:{1}", ex.Message, ex.StackTrace), "MonitoringInput.Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                
                EntryPointHelper.IsIgnoreQuestionOnExit = true;
                Application.Current.Shutdown();
            }
            finally
            {
                // Runs on every path after the wait succeeded, including a normal return from
                // app.Run.
                mutex.ReleaseMutex();
            }
        }

        

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        private static void app_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(string.Format("Ошибка выполнения:{0}\r\nStackTrace:{1}", e.Exception.Message, e.Exception.StackTrace), "MonitoringInput.Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops the dispatcher from rethrowing it; the
            // application is then shut down on purpose.
            e.Handled = true;
            Logger.Instance.Save(e.Exception);
            EntryPointHelper.IsIgnoreQuestionOnExit = true;
            Application.Current.Shutdown();
        }
    }   
    
    /// <summary>
    /// Plain holder for Excel and Word file names, style names and a cell-parse XML file name, with
    /// no logic or validation.
    /// </summary>
    public class ExcelConvertArg
    {
        public string ExcelFileName { get; set; }
        public string WordFileName { get; set; }
        public string[] NotReadonlyStyles { get; set; }
        public string CellParseXmlFileName { get; set; }
    }
}
