/*
 * Start view model for the Top level, adding three commands to the base. The first command
 * converts a chosen Excel file, optionally with a Word document, into an MTemplate on a
 * BackgroundWorker. When the worker finishes, the template is passed to a wizard dialog. While
 * converting, IsConverting and a cleared IsCommandsEnable disable the commands, and the completion
 * handler restores both. The second command builds a data update pack in the same way as at the
 * Middle level. The third command opens the tree check window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Converter.ExcelConvert;
using Shared.Command;
using Microsoft.Win32;
using System.IO;
using MonitoringInput.Wizard.DistributeTemplate;
using System.ComponentModel;
using MonitoringInput.Service;
using MonitoringInput.UpdatePack;
using Reflection = System.Reflection;
using MonitoringInput.Dialogs;

namespace MonitoringInput.Start
{
    /// <summary>
    /// Представление данных для <see cref="StartTopLevelWindow"/>
    /// </summary>
    public class StartTopLevelViewModel : BaseLevelViewModel<StartTopLevelWindow>
    {
        #region public MTemplate MTemplate ...
        /// <summary>
        /// Holds the most recent converted template; it is set when a conversion succeeds and then
        /// passed to the wizard.
        /// </summary>
        private MTemplate _mTemplate;

        /// <summary>
        /// Шаблон
        /// </summary>
        public MTemplate MTemplate
        {
            get { return _mTemplate; }
            set
            {
                _mTemplate = value;
                RaisePropertyChanged("MTemplate");
            }
        }
        #endregion

        #region public bool IsConverting ...
        private bool _isConverting;

        /// <summary>
        /// Признак процесса конвертации данных из файла *.xls
        /// </summary>
        public bool IsConverting
        {
            get { return _isConverting; }
            set
            {
                _isConverting = value;
                RaisePropertyChanged("IsConverting");
                // The convert command's CanExecute reads this flag, so the command must be
                // re-queried on every change.
                ConvertExcelFileToTemplateCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region public DelegateCommand ConvertExcelFileToTemplateCommand {get; set;}
        /// <summary>
        /// Команда конвертировать Excel-файл в шаблон
        /// </summary>
        public DelegateCommand ConvertExcelFileToTemplateCommand { get; set; }

        private void onConvertExcelFileToTemplateCommand(object data)
        {
            string fileName = null;
            string wordFileName = null;
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Filter = "Excel Worksheets|*.xls;*.xlsx";
            // A cancelled dialog leaves fileName null, and the check below ends the command.
            if (dialog.ShowDialog() == true)
                fileName = dialog.FileName;
            if (string.IsNullOrEmpty(fileName))
                return;
            // No is the default; the Word document is optional.
            MessageBoxResult r = MessageBox.Show("Добавить в шаблон также документ Microsoft Word?",
                "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (r == MessageBoxResult.Yes)
            {
                dialog = new OpenFileDialog();
                dialog.Multiselect = false;
                dialog.Filter = "Word Documents|*.doc;*.docx";
                // If the Word dialog is cancelled, wordFileName stays null and the conversion runs
                // on the Excel file alone.
                if (dialog.ShowDialog() == true)
                    wordFileName = dialog.FileName;
            }
            convertExcelToTemplate(fileName, wordFileName);

        }

        private bool canConvertExcelFileToTemplateCommand(object data)
        {
            // Disabled while a conversion runs or while the base has commands turned off.
            return !IsConverting && IsCommandsEnable;
        }
        #endregion

        #region public DelegateCommand MakeDataUpdatePackCommand {get; set;}
        /// <summary>
        /// Команда сформировать пакет обновления данных
        /// </summary>
        public DelegateCommand MakeDataUpdatePackCommand { get; set; }

        private void onMakeDataUpdatePackCommand(object data)
        {
            try
            {
                MakeUpdatePackWindow w = new MakeUpdatePackWindow();
                MakeUpdatePackViewModel vm = new MakeUpdatePackViewModel(w);
                w.ViewModel = vm;
                w.Owner = _owner;
                w.ShowDialog();
                // A result other than OK ends the command before any file is touched.
                if (vm.Result != MessageBoxResult.OK)
                    return;
                string fileName = PackMemberWrapper.GenerateDataPackFileName();
                if (File.Exists(fileName))
                {
                    MessageBoxResult r = MessageBox.Show(string.Format("Файл \"{0}\" уже существует.\r\nПерезаписать его?", fileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (r == MessageBoxResult.No)
                        return;
                    // Clears a read-only attribute so that the delete can succeed.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }
                PackMemberWrapper.MakeDataPack(vm.PackMemberWraperCollection, fileName);

                MessageBoxWindow.Show(_owner, string.Format("Сформирован файл \"{0}\".\r\n\r\n" +
                    "Для завершения операции отправьте созданный файл на нижележащие уровни.", fileName), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, fileName);

            }
            catch (Exception ex)
            {
                // Logged first so that the error is recorded even if the user dismisses the box.
                Logger.Instance.Save(ex);
                MessageBox.Show(string.Format("Ошибка формирования пакета обновления.\r\nОшибка:\r\n{0}\r\nStackTrace:\r\n{1}", ex.Message, ex.StackTrace), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        private bool canMakeDataUpdatePackCommand(object data)
        {
            return IsCommandsEnable;
        }
        #endregion

        #region public DelegateCommand FixTreeCommand {get; set;}
        /// <summary>
        /// Команда восстановить Дерево объектов отчетности
        /// </summary>
        public DelegateCommand FixTreeCommand { get; set; }

        private void onFixTreeCommand(object data)
        {
            CheckTreeWindow w = new CheckTreeWindow();
            w.Owner = _owner;
            // Each open creates a new view model, which reloads the tree from storage.
            w.ViewModel = new MonitoringInput.Service.CheckTreeViewModel();
            w.ShowDialog();
        }
        #endregion

        #region public StartTopLevelViewModel(StartTopLevelWindow owner) : base(owner)
        /// <summary>
        /// Конструктор представления данных для 
        /// <see cref="StartTopLevelWindow"/>
        /// </summary>
        /// <param name="owner">Окно, для которого предназначено
        /// представление данных</param>
        public StartTopLevelViewModel(StartTopLevelWindow owner)
            : base(owner, AppLevelEnum.Top)
        {
            // These method groups convert to the same delegates that the Middle level builds
            // explicitly.
            ConvertExcelFileToTemplateCommand = new DelegateCommand(onConvertExcelFileToTemplateCommand, canConvertExcelFileToTemplateCommand);
            MakeDataUpdatePackCommand = new DelegateCommand(onMakeDataUpdatePackCommand, canMakeDataUpdatePackCommand);
            FixTreeCommand = new DelegateCommand(onFixTreeCommand, null);
        }
        #endregion

        /// <summary>
        /// Extends the base refresh with this level's commands. FixTreeCommand has no CanExecute,
        /// so it has nothing to refresh.
        /// </summary>
        protected override void raiseCommandsCanExecuted()
        {
            base.raiseCommandsCanExecuted();
            ConvertExcelFileToTemplateCommand.RaiseCanExecuteChanged();
            OpenTemplateCommand.RaiseCanExecuteChanged();
            MakeDataUpdatePackCommand.RaiseCanExecuteChanged();
        }

        #region private void convertExcelToTemplate(string excelFileName, string wordFileName)
        /// <summary>
        /// Runs on the UI thread: it disables the commands, sets a wait cursor and status text, and
        /// starts the worker. It returns at once; the completion handler undoes this state.
        /// </summary>
        private void convertExcelToTemplate(string excelFileName, string wordFileName)
        {
            IsConverting = true;
            IsCommandsEnable = false;
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string dir = System.IO.Path.GetDirectoryName(assembly.Location);
            // CellParse.xml is expected in a Service folder next to the executing assembly.
            string cellParseXmlFileName = Path.Combine(dir, "Service");
            cellParseXmlFileName = Path.Combine(cellParseXmlFileName, "CellParse.xml");
            StatusBarText = "Конвертация файла...";
            _owner.Cursor = Cursors.Wait;
            ExcelConvertArg arg = new ExcelConvertArg()
            {
                ExcelFileName = excelFileName,
                WordFileName = wordFileName,
                NotReadonlyStyles = new string[] { "NoReadOnly", "NotReadOnly", "UnReadOnly" },
                CellParseXmlFileName = cellParseXmlFileName
            };
            // A new worker is created for each conversion; the completion handler detaches its
            // events and disposes it.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // The argument object carries all input, so DoWork needs nothing from the view model.
            worker.RunWorkerAsync(arg);


        }

        /// <summary>
        /// Runs after DoWork, on the thread that started the worker, so it may touch the window and
        /// the UI state.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // UI state is restored before the result is checked, so commands come back after both
            // success and failure.
            IsCommandsEnable = true;
            IsConverting = false;
            _owner.Cursor = Cursors.Arrow;
            StatusBarText = "";
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.DoWork -= new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.Dispose();
            // DoWork returns either a template or the caught exception through e.Result, and this
            // type test tells the two apart.
            if (e.Result is Exception)
            {
                Exception ex = e.Result as Exception;
                Logger.Instance.Save(ex);
                MessageBox.Show(string.Format("Ошибка: {0}", ex.Message), "Мониторинг.Ошибка конвертации", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Any non-exception result goes to the wizard, including a null template.
                MTemplate = e.Result as MTemplate;
                Reflection.Assembly assembly = Reflection.Assembly.GetExecutingAssembly();
                string dir = System.IO.Path.GetDirectoryName(assembly.Location);
                // Path of the periods file passed to the wizard, relative to the assembly folder.
                string periodFileName = Path.Combine(dir, "ExcelConvert\\Data\\Periods.xml");


                WizardWindow wizardWindow = new WizardWindow();
                string userName = ConfigHelper.UserName;
                // The Guid constructor throws on a malformed ConfigHelper.UserId; this handler has
                // no catch around it.
                Guid userId = new Guid(ConfigHelper.UserId);
                WizardViewModel wizardViewModel = new WizardViewModel(wizardWindow, MTemplate, periodFileName, userName, userId);
                wizardWindow.ViewModel = wizardViewModel;
                wizardWindow.Owner = _owner;
                wizardWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Runs on a worker thread and touches no UI. It catches every exception and returns it as
        /// the result.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                MTemplate template = null;
                ExcelConvertArg arg = e.Argument as ExcelConvertArg;
                // The template is parsed first; the Word document is added to it only when a Word
                // file name was given.
                template = MTemplate.ParseFromExcelFile(arg.ExcelFileName, arg.NotReadonlyStyles, arg.CellParseXmlFileName, true);
                if (!string.IsNullOrEmpty(arg.WordFileName))
                    MTemplate.AddWordDocument(
                        template,
                        arg.WordFileName);
                e.Result = template;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }
        #endregion
    }
}
