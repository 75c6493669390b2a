/*
 * Backs the application's start window: it offers the three application levels, wires
 * DelegateCommands that each open a modal dialog owned by the start window or act on report,
 * template and backup files, and keeps the window's status flags current. The constructor sets
 * everything up in a fixed order: alert logging, level selection, commands, storage folders, the
 * window manager bound to the owner's panel, local storage, a first scan of the incoming folder,
 * the folder watcher, menus, reminders, a background module backup and cleanup after a version
 * rollback. A FileSystemWatcher on the incoming root folder rescans it on create, delete and
 * rename, and each scan updates IsExistsIncomingData and announces newly arrived data. Report
 * reminders are notify windows kept by WindowManager and matched by interval key, with the user's
 * "do not show again" choices stored under a Service element in local storage. Dispose detaches
 * and releases the watcher and may run only once per instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Contracts;
using ReportData;
using Converter;
using Converter.ExcelConvert;
using Converter.Data;
using MonitoringInput.Dialogs;
using MonitoringInput.Managers;
using MonitoringInput.Distribute;
using MonitoringInput.Wizard;
using MonitoringInput.Outgoing;
using MonitoringInput.Wizard.NewReportWizard;
using MonitoringInput.Wizard.SettingsWizard;
using MonitoringInput.OrgStructure;
using MonitoringInput.Help;
using MonitoringInput.Incoming;
using MonitoringInput.Wrappers;
using MonitoringInput.Controls;
using MonitoringInput.ResponseWindows;
using MonitoringInput.ScheduleBackup;
using MonitoringInput.TemplateEdit;
using Shared.Command;
using Shared.Base;
using ExternalData = MonitoringInput.ExternalData;

namespace MonitoringInput.Start
{
	/// <summary>
	/// Модель представления для шаблона стартового окна приложения
	/// </summary>
	public abstract class BaseLevelViewModel<TWindow>: BasePropertyChanged, IDisposable
		where TWindow: System.Windows.Window, IStartWindow
	{
		#region Fields

		/// <summary>
		/// Help entries for the help button; MenuHelpMenuItems gets its own set from a second
		/// createHelpMenu call, since a WPF element can have only one parent.
		/// </summary>
		protected ObservableCollection<Control> _buttonHelpMenuItems;
		protected ObservableCollection<Control> _menuHelpMenuItems;
		protected ObservableCollection<Control> _backupMenuItems;
		private string _statusBarText;
		private ObservableCollection<AppLevelWrapper> _appLevelWrappers;
		private AppLevelWrapper _selectedAppLevelWrapper;
		private bool _isExistsIncomingData;
		private bool _isNewReportSoon;
		private bool _isReportToCompleteSoon;
		/// <summary>
		/// Level passed to the constructor; it must equal the AppLevel of one of the three wrappers
		/// built there.
		/// </summary>
		protected AppLevelEnum _appLevel;
		/// <summary>
		/// Start window that owns every dialog opened here; closing it ends the application after
		/// exit, a user-data change or a restore.
		/// </summary>
		protected TWindow _owner;
		/// <summary>
		/// Created in initDownloadWatcher during construction and released by Dispose through
		/// disposeFolderWatcher.
		/// </summary>
		private FileSystemWatcher _downloadFolderWatcher;

		private static readonly object __locker = new object();
		/// <summary>
		/// Starts as true, so every command whose can-method reads IsCommandsEnable is enabled when
		/// the window opens.
		/// </summary>
		private bool _isCommandsEnable = true;
		/// <summary>
		/// Set by Dispose; a second Dispose call sees it and throws.
		/// </summary>
		protected bool _isDisposed = false;

		#endregion

		#region Properties

		/// <summary>
		/// Флаг, если true, то диалог запроса подтверждения закрытия приложения не отображается.
		/// </summary>
		public bool IsIgnoreQuestionOnExit
		{
			// The flag lives in EntryPointHelper, not in this instance, so every reader shares it;
			// it is set to true just before _owner.Close() after a user-data change or a restore,
			// so the window closes without asking.
			get
			{
				return EntryPointHelper.IsIgnoreQuestionOnExit;
			}
			set
			{
				EntryPointHelper.IsIgnoreQuestionOnExit = value;
			}
		}

		public ObservableCollection<Control> ButtonHelpMenuItems
		{
			get { return _buttonHelpMenuItems; }
			set
			{
				_buttonHelpMenuItems = value;
				RaisePropertyChanged("ButtonHelpMenuItems");
			}
		}

		public ObservableCollection<Control> MenuHelpMenuItems
		{
			get { return _menuHelpMenuItems; }
			set
			{
				_menuHelpMenuItems = value;
				RaisePropertyChanged("MenuHelpMenuItems");
			}
		}

		public ObservableCollection<Control> BackupMenuItems
		{
			get { return _backupMenuItems; }
			set
			{
				_backupMenuItems = value;
				RaisePropertyChanged("BackupMenuItems");
			}
		}		

		/// <summary>
		/// Заголовок окна приложения
		/// </summary>
		public string WindowTitle
		{
			get
			{
				string strLevel = "";
				// The title is built anew on each read from the current user. If both IsFGO and
				// IsSubjectRF are true, the second check wins and the prefix is "Субъект РФ - ";
				// for an FGO user with territorial items the result reads Мониторинг (ФГО - "org"
				// есть территориальные органы, (name)).
				string strIsExsistTerritoryItemsInfo = ((ExternalData.BaseUser)ExternalData.CurrentUser.Instance).HasTerritoryItems ? "есть территориальные органы" : "нет территориальных органов";
				if(((ExternalData.BaseUser)ExternalData.CurrentUser.Instance).IsFGO)
				{
					strLevel = "ФГО - ";
				}

				if(((ExternalData.BaseUser)ExternalData.CurrentUser.Instance).IsSubjectRF)
				{
					strLevel = "Субъект РФ - ";
				}

				return String.Format("Мониторинг ({0}\"{1}\" {2}, ({3}))", strLevel, ((ExternalData.BaseUser)CurrentUser).OrganizationName, strIsExsistTerritoryItemsInfo, ((ExternalData.BaseUser)CurrentUser).ResponsibleFullName);
			}
		}

		/// <summary>
		/// Данные текущего пользователя
		/// </summary>
		public ExternalData.CurrentUser CurrentUser
		{
			get { return ExternalData.CurrentUser.Instance; }
		}

		/// <summary>
		/// Текст в подвале окна
		/// </summary>
		public string StatusBarText
		{
			get
			{
				return _statusBarText;
			}
			set
			{
				_statusBarText = value;
				RaisePropertyChanged("StatusBarText");
			}
		}

		/// <summary>
		/// Версия программы
		/// </summary>
		public string Version
		{
			get
			{
				// Reads the version of the executing assembly, so it shows this module's version.
				Version v = Assembly.GetExecutingAssembly().GetName().Version;
				return String.Format("Мониторинг. Версия: {0}", v);
			}
		}

		/// <summary>
		/// Список уровней для ComboBox
		/// </summary>
		public ObservableCollection<AppLevelWrapper> AppLevelWrappers
		{
			get
			{
				return _appLevelWrappers;
			}
			set
			{
				_appLevelWrappers = value;
				RaisePropertyChanged("AppLevelWrappers");
			}
		}

		/// <summary>
		/// Текущий элемент в списке уровней
		/// </summary>
		public AppLevelWrapper SelectedAppLevelWrapper
		{
			get
			{
				return _selectedAppLevelWrapper;
			}

			set
			{
				_selectedAppLevelWrapper = value;
				RaisePropertyChanged("SelectedAppLevelWrapper");
			}
		}

		/// <summary>
		/// Флаг если true, то есть входящие данные
		/// </summary>
		public bool IsExistsIncomingData
		{
			get
			{
				return _isExistsIncomingData;
			}
			set
			{
				_isExistsIncomingData = value;
				RaisePropertyChanged("IsExistsIncomingData");
			}
		}

		/// <summary>
		/// Доступны ли команды окна
		/// </summary>
		public bool IsCommandsEnable
		{
			get
			{
				return _isCommandsEnable;
			}
			set
			{
				_isCommandsEnable = value;
				RaisePropertyChanged("IsCommandsEnable");
				// After the property notice, the commands are asked to re-query CanExecute so
				// bound buttons follow the new value at once.
				raiseCommandsCanExecuted();
			}
		}

		/// <summary>
		/// Возможно, пора создать новый отчет
		/// </summary>
		public bool IsNewReportSoon
		{
			get
			{
				return _isNewReportSoon;
			}
			set
			{
				_isNewReportSoon = value;
				RaisePropertyChanged("IsNewReportSoon");
			}
		}

		/// <summary>
		/// Пришло время завершить создание отчета
		/// </summary>
		public bool IsReportToCompleteSoon
		{
			get
			{
				return _isReportToCompleteSoon;
			}
			set
			{
				_isReportToCompleteSoon = value;
				RaisePropertyChanged("IsReportToCompleteSoon");
			}
		}

		#endregion

		#region Commands
		/// <summary>
		/// Команда "Создать новый отчет"
		/// </summary>
		public DelegateCommand NewReportCommand { get; set; }

		private void onNewReportCommand(object data)
		{
			newReportInit();
		}

		private bool canNewReportCommand(object data)
		{
			return IsCommandsEnable;
		}

		/// <summary>
		/// Команда "Открыть отчет"
		/// </summary>
		public DelegateCommand OpenReportCommand { get; set; }
		
		protected virtual void onOpenReportCommand(object data)
		{
			// Lists .rptm files under ReportFolder and its subfolders; a null result means no file
			// was taken and nothing happens.
			OpenFileData fileData = OpenFileWindow.Show(_owner, ConfigHelper.ReportFolder, new string[] { ".rptm" }, SearchOption.AllDirectories, "Выбор отчета", OpenFileViewTypeEnum.Report, true);

			if(fileData != null)
			{
				try
				{
					string fullFileName = fileData.Wrapper.FullFileName;
					// Loads the report from the chosen file; a failure here or while showing the
					// window is logged and reported, and the reminder refresh below is skipped.
					ReportObj reportObj = new ReportObjLocal(fullFileName).ro;
					// The report opens for the current user singleton when the dialog says the
					// current user was chosen, otherwise for the user picked in the dialog.
					ReportWindow window = fileData.IsCurrentUserSelected
						              ? new ReportWindow(reportObj, ExternalData.CurrentUser.Instance)
						              : new ReportWindow(reportObj, fileData.SelectedUser);
					window.Owner = _owner;
					window.ShowDialog();
					// Reminders are rebuilt after the report window closes, since the report may
					// now exist and close its reminder.
					remindeForNewReport();
				}
				catch(Exception ex)
				{
					MessageBox.Show(String.Format("Ошибка отображения шаблона {0}", fileData.Wrapper.FullFileName), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
					Logger.Instance.Save(ex);
				}
			}
		}

		protected virtual bool canOpenReportCommand(object data)
		{
			return IsCommandsEnable;
		}

		public bool IsEnableRunSettingsCommand
		{
			get
			{
				// Same test as canRunSettingsCommand, exposed as a property and re-raised from
				// raiseCommandsCanExecuted so bindings can follow it.
				return IsCommandsEnable && ConfigHelper.CanChangeUser;
			}
		}

		/// <summary>
		/// Команда "Задать данные для пользователя уровня"
		/// </summary>
		public DelegateCommand RunSettingsCommand { get; set; }

		protected virtual void onRunSettingsCommand(object data)
		{
			// Copies of both user singletons are taken before the wizard runs, so the comparison
			// afterwards can tell whether the wizard changed either of them.
			ExternalData.BaseUser tempCurrentUser = ExternalData.CurrentUser.Instance.Clone();
			ExternalData.BaseUser tempUpLevelUser = ExternalData.UpLevelUser.Instance.Clone();

			SettingsWizardWindow wnd = new SettingsWizardWindow();
			wnd.Owner = this._owner;
			SettingsWizardViewModel vm = new SettingsWizardViewModel(wnd, null, false);
			wnd.ViewModel = vm;
			wnd.ShowDialog();

			// On cancel nothing is compared and the program keeps running.
			if(vm.DialogResult == MessageBoxResult.Cancel)
			{
				return;
			}

			// Any change to either user makes the program close at once without the exit question;
			// the new data takes effect after a restart.
			if(!ExternalData.CurrentUser.Instance.Equals(tempCurrentUser) || !ExternalData.UpLevelUser.Instance.Equals(tempUpLevelUser))
			{
				MessageBox.Show("Данные пользователя были изменены. Перезапустите программу.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
				IsIgnoreQuestionOnExit = true;
				_owner.Close();
			}
		}

		protected virtual bool canRunSettingsCommand(object data)
		{
			return IsCommandsEnable && ConfigHelper.CanChangeUser;
		}

		/// <summary>
		/// Команда "Помощь"
		/// </summary>
		public DelegateCommand HelpCommand { get; set; }

		private void onHelpCommand(object data)
		{
			// Default help file for the main window; a non-null parameter, such as a help menu
			// item's FileName, replaces it.
			String xpsFileName = @"Help\MainWindowHelp.xps";
			if (data != null) xpsFileName = data.ToString();
			HelpWindow wndHelp = new HelpWindow(xpsFileName, "Справка");
			wndHelp.Owner = this._owner;
			// Shown with Show rather than ShowDialog, so the help stays open while the user keeps
			// working in the main window.
			wndHelp.Show();
		}

		private bool canHelpCommand(object data)
		{
			return IsCommandsEnable;
		}

		public DelegateCommand ExitCommand { get; set; }
		protected virtual void onExitCommand(object data)
		{
			_owner.Close();
		}

		protected virtual bool canExitCommand(object data)
		{
			return IsCommandsEnable;
		}

		public DelegateCommand DistributeTemplateCommand { get; set; }
		private void onDistributeTemplateCommand(object data)
		{
			// Only .mrpt templates under TemplateFolder and its subfolders are offered; the
			// distribution dialog gets the chosen template and the configured distribution file.
			OpenFileData fileData = OpenFileWindow.Show(_owner, ConfigHelper.TemplateFolder, new string[] { ".mrpt" }, SearchOption.AllDirectories, "Выбор шаблона", OpenFileViewTypeEnum.Template, false);

			if(fileData != null)
			{
				string fileNameTemplate = fileData.Wrapper.FullFileName;

				DistributeWindow wnd = new DistributeWindow();
				DistributeViewModel vm = new DistributeViewModel(wnd, fileNameTemplate, ConfigHelper.DistributionFullFileName);
				wnd.Owner = this._owner;
				wnd.ViewModel = vm;
				wnd.ShowDialog();
			}
		}

		private bool canDistributeTemplateCommand(object data)
		{
			return IsCommandsEnable;
		}

		public DelegateCommand IncomingListCommand { get; set; }
		private void onIncomingListCommand(object data)
		{
			IncomingListWindow wnd = new IncomingListWindow();
			wnd.ViewModel = new IncomingListViewModel(wnd);
			wnd.Owner = _owner;
			wnd.ShowDialog();
			// The list's view model is disposed only after the modal window has closed.
			wnd.ViewModel.Dispose();
		}

		private bool canIncomingListCommand(object data)
		{
			return IsCommandsEnable;
		}

		public DelegateCommand OpenTemplateCommand { get; set; }
		private void onOpenTemplateCommand(object data)
		{
			OpenFileData fileData = OpenFileWindow.Show(_owner, ConfigHelper.TemplateFolder, new string[] { ".mrpt" }, SearchOption.AllDirectories, "Выбор шаблона", OpenFileViewTypeEnum.Template, false);

			if(fileData != null)
			{
				// The chosen template file is loaded into a ModelObj and shown in a modal
				// ModelWindow.
				ModelObj modelObj = new ModelObj(fileData.Wrapper.FullFileName);
				ModelWindow wnd = new ModelWindow(modelObj);
				wnd.Owner = _owner;
				wnd.ShowDialog();
			}
		}

		private bool canOpenTemplateCommand(object data)
		{
			return IsCommandsEnable;
		}

		public DelegateCommand CreateResponseByPhoneCommand { get; set; }
		private void onCreateResponseByPhoneCommand(object data)
		{
			ResponseWindow wnd = new ResponseWindow();

			wnd.ViewModel = new ResponseViewModel(wnd);
			wnd.Owner = _owner;
			wnd.ShowDialog();
		}

		private bool canCreateResponseByPhoneCommand(object data)
		{
			return true;
		}

		public DelegateCommand SetUpLevelUserCommand { get; set; }
		/// <summary>
		/// Bound to SetUpLevelUserCommand; the body runs no code, so the command has no effect when
		/// executed.
		/// </summary>
		private void onSetUpLevelUserCommand(object data)
		{
		}

		private bool canSetUpLevelUserCommand(object data)
		{
			return true;
		}

		public DelegateCommand TreeEditCommand { get; set; }
		private void onTreeEditCommand(object data)
		{
			DistribTreeEditWindow wnd = new DistribTreeEditWindow();
			wnd.ViewModel = new DistribTreeEditViewModel(wnd);
			wnd.Owner = _owner;
			wnd.ShowDialog();
			wnd.ViewModel.Dispose();
		}

		private bool canTreeEditCommand(object data)
		{
			return true;
		}

		public DelegateCommand DeleteReportCommand { get; set; }
		private void onDeleteReportCommand(object data)
		{
			// The report is not erased: it is moved by ArcHelper.MoveFileToArcFolder, and the
			// message shows the folder and new name it received there.
			OpenFileData fileData = OpenFileWindow.Show(_owner, ConfigHelper.ReportFolder, new string[] { ".rptm" }, SearchOption.AllDirectories, "Выбор отчета", OpenFileViewTypeEnum.Report, true);

			if(fileData != null)
			{
				// No is the default button; any answer other than No goes on to move the file.
				MessageBoxResult res = MessageBox.Show(String.Format("Вы уверены, что хотите удалить отчет \"{0}\"?", fileData.Wrapper.FullFileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if(res == MessageBoxResult.No)
				{
					return;
				}

				String arcFileName = ArcHelper.MoveFileToArcFolder(fileData.Wrapper.FullFileName);
				MessageBox.Show(String.Format("Файл отчета\r\n\r\n\"{0}\"\r\n\r\nперенесен в каталог\r\n\r\n\"{1}\"\r\n\r\nс именем\r\n\r\n\"{2}\"", fileData.Wrapper.FullFileName, Path.GetDirectoryName(arcFileName), Path.GetFileName(arcFileName)), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);

				// Reminders are rebuilt because a moved report can bring back the reminder for its
				// period.
				remindeForNewReport();
			}
		}

		private bool canDeleteReportCommand(object data)
		{
			return true;
		}

		public DelegateCommand DeleteTemplateCommand { get; set; }
		private void onDeleteTemplateCommand(object data)
		{
			// Works like report deletion but on .mrpt templates from TemplateFolder, which are
			// also moved to the archive folder rather than erased.
			OpenFileData fileData = OpenFileWindow.Show(_owner, ConfigHelper.TemplateFolder, new string[] { ".mrpt" }, SearchOption.AllDirectories, "Выбор шаблона", OpenFileViewTypeEnum.Template, false);

			if(fileData != null)
			{
				MessageBoxResult res = MessageBox.Show(String.Format("Вы уверены, что хотите удалить шаблон отчета \"{0}\"?", fileData.Wrapper.FullFileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if(res == MessageBoxResult.No)
				{
					return;
				}

				String arcFileName = ArcHelper.MoveFileToArcFolder(fileData.Wrapper.FullFileName);
				MessageBox.Show(String.Format("Файл шаблона отчета\r\n\r\n\"{0}\"\r\n\r\nперенесен в каталог\r\n\r\n\"{1}\"\r\n\r\nс именем\r\n\r\n\"{2}\"", fileData.Wrapper.FullFileName, Path.GetDirectoryName(arcFileName), Path.GetFileName(arcFileName)), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);

				remindeForNewReport();
			}
		}

		private bool canDeleteTemplateCommand(object data)
		{
			return true;
		}

		public DelegateCommand ReceiveReportsInfoCommand { get; set; }
		private void onReceiveReportsInfoCommand(object data)
		{
			// Only templates directly in TemplateFolder are listed; the first becomes the dialog's
			// starting selection, and with none the dialog is not opened.
			IEnumerable<CommonWrapper> templates = ReportHelper.GetTemplateWrappers(ConfigHelper.TemplateFolder, SearchOption.TopDirectoryOnly);
			
			CommonWrapper initialTemplate = templates.FirstOrDefault();
			if(initialTemplate == null)
			{
				MessageBox.Show("Не найдены шаблоны отчетов", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			ReceivedInspectionWindow wnd = new ReceivedInspectionWindow();
			ReceivedInspectionViewModel vm = new ReceivedInspectionViewModel(wnd, templates, (initialTemplate.Data as Converter.Data.Template).Id, ExternalData.CurrentUser.Instance);
			wnd.ViewModel = vm;
			wnd.Owner = _owner;
			wnd.ShowDialog();
			// The selected template, year and interval are saved after every close of the dialog,
			// however it was closed.
			ReceivedInspectionViewModel.SaveInspectionValues(vm.SelectedCommonWrapper, vm.Year, vm.SelectedInterval);
		}

		private bool canReceiveReportsInfoCommand(object data)
		{
			return true;
		}

		public DelegateCommand ShowStorageItemListCommand { get; set; }
		private void onShowStorageItemListCommand(object data)
		{
			StorageListWindow wnd = new StorageListWindow();
			wnd.ViewModel = new StorageListViewModel(wnd);
			wnd.Owner = _owner;
			wnd.ShowDialog();
		}

		private bool canShowStorageItemListCommand(object data)
		{
			return true;
		}

		public DelegateCommand ZipDataFilesCommand { get; set; }
		private void onZipDataFilesCommand(object data)
		{
			try
			{
				// Failures are logged and shown with their message; a null or empty path returned
				// from the backup call shows no message.
				string pathToFile = BackupRestoreHelper.Instance.MakeBackup(null, true);

				if(!String.IsNullOrEmpty(pathToFile))
				{
					MessageBox.Show(String.Format("Выполнено резервное копирование данных.\r\n\r\nСформирован файл резервной копии \"{0}\"", pathToFile), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
			catch(Exception ex)
			{
				Logger.Instance.Save(ex);
				MessageBox.Show(String.Format("Произошла ошибка при выполнении резервного копирования данных: {0}", ex.Message), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private bool canZipDataFilesCommand(object data)
		{
			return true;
		}

		public DelegateCommand UnZipDataCommand { get; set; }
		private void onUnZipDataCommand(object data)
		{
			// The file dialog starts in BackupFolder and lists only files with the
			// BACKUP_EXTENSION of BackupRestoreHelper.
			OpenFileDialog dialog = new OpenFileDialog() { Multiselect = false, InitialDirectory = ConfigHelper.BackupFolder, Filter = String.Format("Monitoring backup files|*{0}", BackupRestoreHelper.BACKUP_EXTENSION) };
			if(dialog.ShowDialog() == true)
			{
				// Path.GetTempFileName creates an empty file to reserve a unique name; it is
				// deleted so the safety backup below can be written under that name.
				string tempCurrentDbFileName = Path.GetTempFileName();
				if(File.Exists(tempCurrentDbFileName)) File.Delete(tempCurrentDbFileName);

				Exception tempDbException = null;
				try
				{
					// A safety backup of the current data is made first, so a failed restore can
					// be undone from it.
					BackupRestoreHelper.Instance.MakeBackup(tempCurrentDbFileName, false);
				}
				catch(Exception ex)
				{
					Logger.Instance.Save(ex);
					tempDbException = ex;
				}

				// Without a safety backup the user chooses whether to risk the restore; No leaves
				// the data untouched.
				if(tempDbException != null)
				{
					MessageBoxResult dialogResult = MessageBox.Show(String.Format("Произошла ошибка при выполнении оперативного резервного копирования данных системы:\r\n{0}\r\n\r\nВ случае сбоя в процессе восстановления данных с резервной копии, текущие данные системы могут быть повреждены.\r\n\r\nПродолжить восстановление?", tempDbException.Message), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
					if(dialogResult == MessageBoxResult.No) return;
				}

				try
				{
					// A true result is reported as success and false as an interrupted restore;
					// either way the program then closes without the exit question so it starts
					// again on the restored data.
					if(BackupRestoreHelper.Instance.MakeRestore(dialog.FileName, false))
						MessageBox.Show("Данные были успешно восстановлены с резервной копии. Перезапустите программу.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
					else
						MessageBox.Show("Восстановление было прервано. Перезапустите программу.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);

					IsIgnoreQuestionOnExit = true;
					_owner.Close();
				}
				catch(Exception ex)
				{
					Logger.Instance.Save(ex);
					// With a safety backup, the previous data is restored from it; without one,
					// the user is told the data may be only partly restored and to retry.
					if(tempDbException == null)
					{
						BackupRestoreHelper.Instance.MakeRestore(tempCurrentDbFileName, false);
						MessageBox.Show(String.Format("В процессе восстановления с резервной копии произошла ошибка.\r\nДанные системы не были обновлены.\r\nОшибка:{0}", ex.Message), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
					else
					{
						MessageBox.Show(String.Format("В процессе восстановления с резервной копии произошла ошибка.\r\nОперативная резервная копия не была создана. Данные системы не могут быть восстановлены не полностью.\r\nРекомендуется выполнить повторную попытку восстановления с резервной копии после устранения причин сбоя.\r\n\r\nОшибка:{0}", ex.Message), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
				}
				finally
				{
					try
					{
						// The temporary backup is removed in every outcome; attributes are reset
						// first so a read-only flag does not block the delete, and any error here
						// is ignored.
						if(File.Exists(tempCurrentDbFileName))
						{
							File.SetAttributes(tempCurrentDbFileName, FileAttributes.Normal);
							File.Delete(tempCurrentDbFileName);
						}
					}
					catch { }

				}
			}
		}

		private bool canUnZipDataCommand(object data)
		{
			return true;
		}

		public DelegateCommand BackupScheduleCommand { get; set; }
		private void onBackupScheduleCommand(object data)
		{
			ScheduleEditWindow wnd = new ScheduleEditWindow();
			wnd.ViewModel = new ScheduleEditViewModel(wnd);
			wnd.Owner = _owner;
			wnd.ShowDialog();
		}

		private bool canBackupScheduleCommand(object data)
		{
			return true;
		}

		public DelegateCommand EditPeriodDataCommand { get; set; }
		private void onEditPeriodDataCommand(object data)
		{
			OpenFileData fileData = OpenFileWindow.Show(_owner, ConfigHelper.TemplateFolder, new string[] { ".mrpt" }, SearchOption.AllDirectories, "Выбор шаблона", OpenFileViewTypeEnum.Template, false);
			if(fileData != null)
			{
				TemplateEditPeriodWindow wnd = new TemplateEditPeriodWindow();
				wnd.ViewModel = new TemplateEditPeriodViewModel(wnd, fileData.Wrapper.FullFileName);
				wnd.Owner = _owner;
				wnd.ShowDialog();
			}
		}

		private bool canEditPeriodDataCommand(object data)
		{
			return true;
		}

		public DelegateCommand GetReportDeliveryTicketCommand { get; set; }
		private void onGetReportDeliveryTicketCommand(object data)
		{
			OpenFileData fileData = OpenFileWindow.Show(_owner, ConfigHelper.ReportFolder, new string[] { ".rptm" }, SearchOption.AllDirectories, "Выбор отчета", OpenFileViewTypeEnum.Report, true);

			if(fileData != null)
			{
				Converter.Data.Report report = fileData.Wrapper.Data as Converter.Data.Report;

				RegisterReportTicketManualWindow wnd = new RegisterReportTicketManualWindow();
				wnd.ViewModel = new RegisterReportTicketManualViewModel(wnd, report);
				wnd.Owner = _owner;
				wnd.ShowDialog();
			}
		}

		private bool canGetReportDeliveryTicketCommand(object data)
		{
			return true;
		}

		public DelegateCommand EditOrgStructureCommand { get; set; }
		private void onEditOrgStructureCommand(object data)
		{
			OrgStructureWindow wnd = new OrgStructureWindow();
			wnd.Owner = _owner;
			wnd.ViewModel = new OrgStructureViewModel(wnd);
			wnd.ShowDialog();
		}

		private bool canEditOrgStructureCommand(object data)
		{
			return true;
		}

		/// <summary>
		/// Команда "Обновить информацию об отчетных периодах"
		/// </summary>
		public DelegateCommand ReplaceReportPropertiesCommand { get; set; }
		private void onReplaceReportPropertiesCommand(object data)
		{
			ReportHelper.ReplaceReportsProperties(_owner);
		}

		private bool canReplaceReportPropertiesCommand(object data)
		{
			return true;
		}

		public DelegateCommand RestorePrevModuleVersionCommand { get; set; }
		private void onRestorePrevModuleVersionCommand(object data)
		{
			try
			{
				Version curVersion = Assembly.GetExecutingAssembly().GetName().Version;

				// Only stored versions lower than the running one count; the last of them, in the
				// order GetStoredVersions returns them, is offered. With current 2.3 and stored
				// 2.1, 2.2 and 2.4 returned in that order, 2.2 is offered.
				List<Version> allVersions = ModulesBackupRestoreHelper.Instance.GetStoredVersions().Where(a => a < curVersion).ToList();
				if(allVersions.Count == 0)
				{
					MessageBox.Show("Не найдены версии программы предшествующие текущей версии.", "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				Version prevVersion = allVersions.Last();
				MessageBoxResult dr = MessageBox.Show(String.Format("Найдена предыдущая версия \"{0}\" программы.\r\nОткатить текущую версию {1} программы до версии \"{0}\"?", prevVersion, curVersion), "MonitoringInput", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if(dr == MessageBoxResult.No) return;

				// Runs only after a Yes answer; any failure in the whole rollback is logged and
				// shown with its message and stack trace.
				ModulesBackupRestoreHelper.Instance.RestoreVersion(prevVersion);
			}
			catch(Exception ex)
			{
				Logger.Instance.Save(ex);
				MessageBox.Show(String.Format("В процессе отката программы к предыдущей версии произошла ошибка.\r\n{0}\r\n\r\n{1}", ex.Message, ex.StackTrace), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private bool canRestorePrevModuleVersionCommand(object data)
		{
			return true;
		}

		public DelegateCommand ReplayPermissionOnEmptyResponseByPhoneCommand { get; set; }
		private void onReplayPermissionOnEmptyResponseByPhoneCommand(object data)
		{
			// Opens the response dialog modally; the command is always enabled.
			ResponseOnEmptyReportWindow wnd = new ResponseOnEmptyReportWindow();

			wnd.ViewModel = new ResponseOnEmptyReportViewModel(wnd);
			wnd.Owner = _owner;
			wnd.ShowDialog();
		}

		private bool canReplayPermissionOnEmptyResponseByPhoneCommand(object data)
		{
			return true; 
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Wires the view model to its window; the window's Panel must already exist, because
		/// WindowManager is created on it here.
		/// </summary>
		public BaseLevelViewModel(TWindow owner, AppLevelEnum appLevel)
		{
			_owner = owner;
			_appLevel = appLevel;

			// Messages and exceptions raised through the static Shared.AlertManager events are
			// only written to the log.
			Shared.AlertManager.ExternalException += AlertManager_ExternalException;
			Shared.AlertManager.ExternalMessage += AlertManager_ExternalMessage;

			AppLevelWrappers = new ObservableCollection<AppLevelWrapper>()
				{
					new AppLevelWrapper(AppLevelEnum.Down, "Первичный уровень"),
					new AppLevelWrapper(AppLevelEnum.Middle, "Промежуточный уровень"),
					new AppLevelWrapper(AppLevelEnum.Top, "Федеральный уровень")
				};

			// Single throws when appLevel matches none of the three wrappers, so only Down, Middle
			// and Top are accepted.
			SelectedAppLevelWrapper = AppLevelWrappers.Single(a => a.AppLevel == _appLevel);

			#region Инициализация команд

			ExitCommand = new DelegateCommand(onExitCommand, canExitCommand);
			RunSettingsCommand = new DelegateCommand(onRunSettingsCommand, canRunSettingsCommand);
			OpenReportCommand = new DelegateCommand(onOpenReportCommand, canOpenReportCommand);
			HelpCommand = new DelegateCommand(onHelpCommand, canHelpCommand);
			NewReportCommand = new DelegateCommand(onNewReportCommand, canNewReportCommand);
			DistributeTemplateCommand = new DelegateCommand(onDistributeTemplateCommand, canDistributeTemplateCommand);
			IncomingListCommand = new DelegateCommand(onIncomingListCommand, canIncomingListCommand);
			OpenTemplateCommand = new DelegateCommand(onOpenTemplateCommand, canOpenTemplateCommand);
			CreateResponseByPhoneCommand = new DelegateCommand(onCreateResponseByPhoneCommand, canCreateResponseByPhoneCommand);
			SetUpLevelUserCommand = new DelegateCommand(onSetUpLevelUserCommand, canSetUpLevelUserCommand);
			TreeEditCommand = new DelegateCommand(onTreeEditCommand, canTreeEditCommand);
			DeleteReportCommand = new DelegateCommand(onDeleteReportCommand, canDeleteReportCommand);
			DeleteTemplateCommand = new DelegateCommand(onDeleteTemplateCommand, canDeleteTemplateCommand);
			ReceiveReportsInfoCommand = new DelegateCommand(onReceiveReportsInfoCommand, canReceiveReportsInfoCommand);
			ShowStorageItemListCommand = new DelegateCommand(onShowStorageItemListCommand, canShowStorageItemListCommand);
			ZipDataFilesCommand = new DelegateCommand(onZipDataFilesCommand, canZipDataFilesCommand);
			UnZipDataCommand = new DelegateCommand(onUnZipDataCommand, canUnZipDataCommand);
			BackupScheduleCommand = new DelegateCommand(onBackupScheduleCommand, canBackupScheduleCommand);
			EditPeriodDataCommand = new DelegateCommand(onEditPeriodDataCommand, canEditPeriodDataCommand);
			GetReportDeliveryTicketCommand = new DelegateCommand(onGetReportDeliveryTicketCommand, canGetReportDeliveryTicketCommand);
			EditOrgStructureCommand = new DelegateCommand(onEditOrgStructureCommand, canEditOrgStructureCommand);
			ReplaceReportPropertiesCommand = new DelegateCommand(onReplaceReportPropertiesCommand, canReplaceReportPropertiesCommand);
			RestorePrevModuleVersionCommand = new DelegateCommand(onRestorePrevModuleVersionCommand, canRestorePrevModuleVersionCommand);
			ReplayPermissionOnEmptyResponseByPhoneCommand = new DelegateCommand(onReplayPermissionOnEmptyResponseByPhoneCommand, canReplayPermissionOnEmptyResponseByPhoneCommand);

			#endregion

			// The two static folder settings apply process-wide to every ModelObj and ReportObj.
			ModelObj.Config_SaveDirModel = ConfigHelper.TemplateFolder;
			ReportObj.Config_SaveDirReport = ConfigHelper.ReportFolder;

			// The window manager must exist before remindeForNewReport, which adds and removes
			// reminder windows through WindowManager.Instance.
			WindowManager.CreateInstance(_owner.Panel);
			// Local storage is set up before the reminders read the saved "do not show again"
			// choices from it.
			EntryPointHelper.InitLocalStorage();

			// One scan runs before the watcher starts, so the incoming-data flag is correct at
			// startup without waiting for a file event.
			scanIncomingFolder();

			initDownloadWatcher();
			// Two separate calls give the button and the menu their own MenuItem instances.
			ButtonHelpMenuItems = createHelpMenu();
			MenuHelpMenuItems = createHelpMenu();
			BackupMenuItems = createBackupMenu();

			remindeForNewReport();
			// Module backup starts on its own thread, so the constructor does not wait for it.
			backupModules();

			// Runs last, after the window state is set up, so its message appears once startup
			// work is done.
			clearRestoreSourceFolder();
		}

		/// <summary>
		/// Finishes a version rollback. A clearFolder.xml file beside the assembly names, in its
		/// root element's FolderToRemove attribute, a folder to delete with all its contents;
		/// without the file the method returns at once. The marker file is deleted only after the
		/// folder is gone, so a failed delete leaves it for the next start to retry. Errors are
		/// logged and shown with the folder name, which is still empty if reading the file failed.
		/// </summary>
		private void clearRestoreSourceFolder()
		{
			var folder = String.Empty;
			try
			{
				var xmlClearFolderFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "clearFolder.xml");
				if(!File.Exists(xmlClearFolderFile)) return;

				var xmlClearFolder = XElement.Parse(File.ReadAllText(xmlClearFolderFile, Encoding.UTF8));

				folder = xmlClearFolder.Attribute("FolderToRemove").Value;
				if(Directory.Exists(folder)) Directory.Delete(folder, true);
				File.SetAttributes(xmlClearFolderFile, FileAttributes.Normal);
				File.Delete(xmlClearFolderFile);
				Logger.Instance.Save(String.Format("Завершен откат версии. Удален файл {0}", xmlClearFolderFile));

				MessageBox.Show(String.Format("Завершен процесс отката версии. Текущая версия программы {0}", Assembly.GetExecutingAssembly().GetName().Version), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch(Exception ex)
			{
				Logger.Instance.Save(ex);
				MessageBox.Show(String.Format("После отката версии произошла ошибка во время очистки каталога \"{0}\":\r\n{1}\r\n{2}", folder, ex.Message, ex.StackTrace), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void backupModules()
		{
			// A backup is made only when no copy of the running version is stored yet, so after
			// the first start of a version this does nothing.
			Version curVersion = Assembly.GetExecutingAssembly().GetName().Version;
			if(!ModulesBackupRestoreHelper.Instance.ContainsVersion(curVersion))
			{
				// A new Thread is a foreground thread by default, so the process does not end
				// while the backup is still running; failures are only logged and the application
				// keeps running.
				Thread th = new Thread(() =>
				                       {
					                       try
					                       {
						                       ModulesBackupRestoreHelper.Instance.BackupCurrentVersion(curVersion);
					                       }
					                       catch(Exception ex)
					                       {
						                       Logger.Instance.Save(ex);
						                       _owner.Dispatcher.BeginInvoke((Action)(() =>
						                                                              {
							                                                              //Нельзя прерывать работу приложения
						                                                              }));
					                       }
				                       }
					);

				th.Start();
			}
		}

		/// <summary>
		/// Logs the text of a message raised through Shared.AlertManager.
		/// </summary>
		private void AlertManager_ExternalMessage(object sender, Shared.Event.TEventArgs<String> e)
		{
			Logger.Instance.Save(e.Data);
		}

		private void AlertManager_ExternalException(object sender, Shared.Event.TEventArgs<Exception> e)
		{
			Logger.Instance.Save(e.Data);
		}

		#region Методы

		/// <summary>
		/// Syncs reminder windows with the report state. For each template and each of its
		/// intervals, an existing report closes that interval's reminder, while a missing report
		/// adds one unless a reminder with that key is already shown. An interval whose delivery
		/// period is closed gets a warning the user cannot close or suppress; otherwise the
		/// reminder shows only if the user has not chosen "do not show again". Errors are logged
		/// and shown with a stack trace.
		/// </summary>
		private void remindeForNewReport()
		{
			try
			{
				IEnumerable<RemindTemplateArgs> argLst = ReportHelper.GetTemplateRemindeInfo(ExternalData.CurrentUser.Instance);

				foreach(var arg in argLst)
				{
					foreach(IntervalArg yInterval in arg.IntervalsByYear)
					{
						// The template code is copied into each interval from the Code attribute
						// of the template's Models element.
						yInterval.TemplateCode = arg.Template.Element("Models").Attribute("Code").Value;
						if(yInterval.IsExistReport)
						{
							//закрываем окно напоминания про заполнение
							var userCntrl = WindowManager.Instance.Items.FirstOrDefault(a => ((RemindAboutReportControl)((NotifyWindowControl)a).Content).Key == yInterval.Key);
							if(userCntrl != null) WindowManager.Instance.Remove(userCntrl);
						}
						else
						{
							//ищем окно
							var userCntrl = WindowManager.Instance.Items.FirstOrDefault(a => ((RemindAboutReportControl)((NotifyWindowControl)a).Content).Key == yInterval.Key);
							if(userCntrl != null) continue;

							var rmndCntrl = new RemindAboutReportControl()
							                {
								                Key = yInterval.Key,
								                Image = MessageBoxImage.Information,
								                MainText = String.Format("Заполните отчет \"{0}\" за отчетный период \"{1} {2}\"", arg.Template.Element("Models").Attribute("FullName").Value, yInterval.Interval.Name, yInterval.Year),
								                IsCheckBoxVisisble = true,
								                CheckBoxText = "Не показывать в следущий раз"
							                };

							// Ticking the box stores the key so the next run skips this reminder.
							rmndCntrl.CheckedChanged += reminderWindowContent_CheckedChanged;

							var notifyControl = new NotifyWindowControl
							                    {
								                    CanUserClose = true,
								                    Title = "Напоминание",
								                    Content = rmndCntrl,
								                    Width = 300,
								                    Height = 200
							                    };

							// A closed delivery interval ignores the stored "do not show again"
							// choice and always shows the reminder.
							if(yInterval.IsDeliveryIntervalClosed)
							{
								rmndCntrl.IsCheckBoxVisisble = false;
								rmndCntrl.Image = MessageBoxImage.Warning;
								notifyControl.CanUserClose = false;
								WindowManager.Instance.Add(notifyControl);
							}
							else
							{
								if(!isExistsReminderNotShowNextTime(yInterval.Key)) WindowManager.Instance.Add(notifyControl);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Logger.Instance.Save(ex);
				MessageBox.Show(String.Format("Ошибка формирования напоминаний.\r\n\r\n{0}\r\n\r\n{1}", ex.Message, ex.StackTrace), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// True only if Service/RemindeWindows holds a RemindeWindow whose Key equals winKey and
		/// whose NotShowNextTime parses as true; a missing Service or RemindeWindows element gives
		/// false. A RemindeWindow lacking either attribute makes Value or Boolean.Parse throw.
		/// </summary>
		private bool isExistsReminderNotShowNextTime(string winKey)
		{
			if(LocalStorage.Storage.Instance.Service == null) return false;

			var remindeWindowsElm = LocalStorage.Storage.Instance.Service.Element("RemindeWindows");
			if(remindeWindowsElm == null) return false;

			var tempAttrs = from item in remindeWindowsElm.Elements("RemindeWindow")
							let key = item.Attribute("Key").Value
							let isNotShowNextTime = Boolean.Parse(item.Attribute("NotShowNextTime").Value)
							where key == winKey && isNotShowNextTime
							select item;
			return tempAttrs.Any();
		}

		/// <summary>
		/// Only ticking the box acts; unticking returns without removing a stored entry. Missing
		/// Service and RemindeWindows elements are created first, then an element such as
		/// RemindeWindow Key="k" NotShowNextTime="true" is added and local storage is saved.
		/// </summary>
		private void reminderWindowContent_CheckedChanged(object sender, BoolEventArgs e)
		{
			RemindAboutReportControl control = sender as RemindAboutReportControl;
			if(!control.CheckState) return;

			XElement remindeWindowsElm = null;
			if(LocalStorage.Storage.Instance.Service == null)
			{
				LocalStorage.Storage.Instance.Service = new XElement("Service");
				remindeWindowsElm = new XElement("RemindeWindows");
				LocalStorage.Storage.Instance.Service.Add(remindeWindowsElm);
			}
			else
			{
				remindeWindowsElm = LocalStorage.Storage.Instance.Service.Element("RemindeWindows");
				if(remindeWindowsElm == null)
				{
					remindeWindowsElm = new XElement("RemindeWindows");
					LocalStorage.Storage.Instance.Service.Add(remindeWindowsElm);
				}
			}
			var tempAttrs = from item in remindeWindowsElm.Elements("RemindeWindow")
							let key = item.Attribute("Key").Value
							let isNotShowNextTime = Boolean.Parse(item.Attribute("NotShowNextTime").Value)
							where key == control.Key && isNotShowNextTime
							select item;
			// An entry already marked true for this key is not added again, so repeated ticks
			// leave one element.
			if(tempAttrs.Any()) return;

			var remindeWindowElm = new XElement("RemindeWindow");
			remindeWindowElm.Add(new XAttribute("Key", control.Key));
			remindeWindowElm.Add(new XAttribute("NotShowNextTime", true));

			remindeWindowsElm.Add(remindeWindowElm);
			LocalStorage.Storage.Instance.Save();
		}

		private void initDownloadWatcher()
		{
			// Watches IncomingRootFolder including subfolders; with no SynchronizingObject set,
			// the handlers run on thread-pool threads, not the window's dispatcher thread.
			_downloadFolderWatcher = new FileSystemWatcher(ConfigHelper.IncomingRootFolder);
			_downloadFolderWatcher.IncludeSubdirectories = true;
			_downloadFolderWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime;
			_downloadFolderWatcher.Created += _downloadFolderWatcher_Created;
			_downloadFolderWatcher.Changed += _downloadFolderWatcher_Changed;
			_downloadFolderWatcher.Deleted += _downloadFolderWatcher_Deleted;
			_downloadFolderWatcher.Renamed += _downloadFolderWatcher_Renamed;
			_downloadFolderWatcher.EnableRaisingEvents = true;
		}

		private void _downloadFolderWatcher_Renamed(object sender, RenamedEventArgs e)
		{
			scanIncomingFolder();
		}

		private void _downloadFolderWatcher_Deleted(object sender, FileSystemEventArgs e)
		{
			scanIncomingFolder();
		}

		/// <summary>
		/// Changes to existing files trigger no rescan; only creation, deletion and renaming do.
		/// </summary>
		private void _downloadFolderWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			//сейчас не нужно
		}

		private void _downloadFolderWatcher_Created(object sender, FileSystemEventArgs e)
		{
			scanIncomingFolder();
		}
		
		/// <summary>
		/// Announces incoming data only on a change from none to some. With the flag false and
		/// files now found, one message is shown; later scans that still find files stay silent,
		/// and an empty folder only clears the flag. The message is skipped while the incoming list
		/// window is open.
		/// </summary>
		private void scanIncomingFolder()
		{
			try
			{
				bool isingDataExists = isIncomingFileExists();

				bool isNotify = false;
				if(IsExistsIncomingData != isingDataExists && isingDataExists)
				{
					isNotify = true;
				}

				IsExistsIncomingData = isingDataExists;

				if(isNotify)
				{
					if(!IncomingListWindow.IsOpen)
					{
						MessageBox.Show("У Вас есть входящие сообщения.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
					}
				}
			}
			catch(UnauthorizedAccessException ex)
			{
				MessageBox.Show(String.Format("Нет доступа к каталогу \"{0}\".\r\n\r\nУбедитесь, что указанный каталог присутствует и к нему обеспечен доступ.", ConfigHelper.IncomingRootFolder), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
				Logger.Instance.Save(ex);
			}
			catch(Exception ex)
			{
				MessageBox.Show(String.Format("Непредвиденная ошибка доступа к каталогу \"{0}\".\r\n\r\nУбедитесь, что указанный каталог присутствует и к нему обеспечен доступ.", ConfigHelper.IncomingRootFolder), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
				Logger.Instance.Save(ex);
			}
		}

		/// <summary>
		/// Walks every file under IncomingRootFolder without stopping at the first match, so all
		/// unreadable or invalid files are collected and listed in one message, joined by ";\r\n":
		/// two bad files a and b appear as "a;\r\nb". Directory.GetFiles itself is not inside the
		/// per-file try, so its errors go to the caller.
		/// </summary>
		private bool isIncomingFileExists()
		{
			bool isExistsFile = false;
			string[] incomingFiles = Directory.GetFiles(ConfigHelper.IncomingRootFolder, "*", SearchOption.AllDirectories);
			List<String> errsLst  = new List<string>();
			foreach(var f in incomingFiles)
			{
				CommonWrapper wrp = null;
				try
				{
					// Пропускаем файлы которые пока недоступны
					if(!Converter.Utils.IsFileAvailable(f, 1500))
					{
						errsLst.Add(f);
						Logger.Instance.Save(String.Format("Файл не доступен для чтения: {0}", f));
						continue;
					}

					// A .dpzip file counts as incoming data without being parsed; the comparison
					// is case-sensitive, so ".DPZIP" is parsed like any other file.
					if(Path.GetExtension(f) == ".dpzip")
					{
						isExistsFile = true;
						continue;
					}

					wrp = CommonWrapper.ParseFromFile(f);
					//Проверяем наличие файлов адресованных владельцу
					if(wrp.DocType != DocTypeEnum.Unknown)
					{
						// A file counts when it is addressed to the current user's code or to no
						// one; otherwise it counts when Distribute.Member.ParentHasChild returns
						// non-null for the current user's code and the recipient code.
						if(wrp.Data.CodeTo == ExternalData.CurrentUser.Instance.Code || String.IsNullOrEmpty(wrp.Data.CodeTo))
							isExistsFile = true;
						else
						{
							//Проверяем кому адресована посылка
							if(Distribute.Member.ParentHasChild(ExternalData.CurrentUser.Instance.Code, wrp.Data.CodeTo, null) != null)
								isExistsFile = true;
						}
					}
					else
					{
						// A file of no known kind is of an invalid format, as in the incoming list.
						errsLst.Add(f);
					}
				}
				catch(Exception ex)
				{
					errsLst.Add(f);
					Logger.Instance.Save(ex);
				}
			}

			if(errsLst.Count > 0)
			{
				string str = String.Join(";\r\n", errsLst.ToArray());
				MessageBox.Show(String.Format("В каталоге \r\n\"{0}\"\r\n присутствуют файлы недопустимого формата:\r\n\r\n{1}\r\n\r\nФайлы не могут быть обработаны, обратитесь к отправителям файлов.", ConfigHelper.IncomingRootFolder, str), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
			}

			return isExistsFile;
		}

		/// <summary>
		/// Runs the new-report wizard; only an OK result creates and opens the report, and
		/// reminders are rebuilt whatever the outcome.
		/// </summary>
		private void newReportInit()
		{
			NewReportWizardWindow wnd = new NewReportWizardWindow();
			NewReportWizardViewModel vm = new NewReportWizardViewModel(wnd);
			wnd.ViewModel = vm;
			wnd.Owner = _owner;
			// With no templates the wizard has already closed its window, which cannot be shown then.
			if(vm.ReportPeriodType.Count > 0) wnd.ShowDialog();
			// Reads the wizard's OK result even when the window was not shown.
			if(vm.DialogResult == MessageBoxResult.OK)
				createReport(vm.TemplateFileName, vm.Year, vm.SelectedInterval.Clone(), vm.User);
			remindeForNewReport();
		}

		private void createReport(String templateFileName, int year, Converter.ExcelConvert.Interval selectedInterval, ExternalData.BaseUser user)
		{
			// Report data is built by ReportHelper from the chosen template file, year, interval
			// and user, and shown in a modal ReportWindow for that user.
			ReportObj reportObj = ReportHelper.GetReportDataForCreateNew(templateFileName, year, selectedInterval, user);

			ReportWindow report = new ReportWindow(reportObj, user);
			report.Owner = _owner;
			report.ShowDialog();
		}

		/// <summary>
		/// Re-queries only the seven commands whose can-methods read IsCommandsEnable, plus the
		/// IsEnableRunSettingsCommand property; it is virtual so derived view models can add their
		/// own commands.
		/// </summary>
		protected virtual void raiseCommandsCanExecuted()
		{
			NewReportCommand.RaiseCanExecuteChanged();
			OpenReportCommand.RaiseCanExecuteChanged();
			RunSettingsCommand.RaiseCanExecuteChanged();
			HelpCommand.RaiseCanExecuteChanged();
			DistributeTemplateCommand.RaiseCanExecuteChanged();
			ExitCommand.RaiseCanExecuteChanged();
			IncomingListCommand.RaiseCanExecuteChanged();

			RaisePropertyChanged("IsEnableRunSettingsCommand");
		}

		/// <summary>
		/// Builds one MenuItem per help entry; each passes its FileName to HelpCommand, which opens
		/// that file instead of the default help. A null list from HelpContentHelper makes this
		/// return null, so the bound collection is null.
		/// </summary>
		protected ObservableCollection<Control> createHelpMenu()
		{
			ObservableCollection<Control> _items = new ObservableCollection<Control>();

			IEnumerable<HelpItem> hItems = HelpContentHelper.GetHelpItems();
			if(hItems == null) return null;

			foreach(HelpItem item in hItems)
			{
				MenuItem mItem = new MenuItem()
				                 {
					                 Header = new TextBlock() { Text = item.Name, VerticalAlignment = VerticalAlignment.Center },
					                 Command = HelpCommand,
					                 CommandParameter = item.FileName,
					                 Icon = new Image() { Source = new BitmapImage(new Uri(@"/MonitoringInput;component/Images/HelpIcon.png", UriKind.RelativeOrAbsolute)), VerticalAlignment = VerticalAlignment.Center, Width = 16, Height = 16, Margin = new Thickness(5), }
				                 };

				_items.Add(mItem);
			}

			return _items;
		}

		protected ObservableCollection<Control> createBackupMenu()
		{
			ObservableCollection<Control> _items = new ObservableCollection<Control>();

			// An empty key marks a separator with no command; since dictionary keys are unique,
			// only one separator can be declared this way.
			Dictionary<String, ICommand> menuItems = new Dictionary<string, ICommand>()
			                                         {
				                                         { "Создать резервную копию", ZipDataFilesCommand },
				                                         { "Восстановить из резервной копии", UnZipDataCommand },
				                                         { String.Empty, null },
				                                         { "Расписание резевного копирования", BackupScheduleCommand }
			                                         };

			foreach(KeyValuePair<string, ICommand> keyValuePair in menuItems)
			{
				if(!String.IsNullOrEmpty(keyValuePair.Key))
				{
					MenuItem mItem = new MenuItem()
					                 {
						                 Header = new TextBlock() { Text = keyValuePair.Key, VerticalAlignment = VerticalAlignment.Center },
						                 Command = keyValuePair.Value
					                 };

					_items.Add(mItem);
				}
				else
				{
					_items.Add(new Separator());
				}
			}

			return _items;
		}

		/// <summary>
		/// Releases the folder watcher and marks the instance disposed; a second call throws
		/// InvalidOperationException. It is virtual, so overrides add their own cleanup.
		/// </summary>
		public virtual void Dispose()
		{
			if(_isDisposed) throw new InvalidOperationException("Alredy disposed");

			disposeFolderWatcher();

			_isDisposed = true;
		}

		private void disposeFolderWatcher()
		{
			// Handlers are detached and raising stopped before Dispose, so no rescan starts on a
			// disposed view model.
			_downloadFolderWatcher.Created -= _downloadFolderWatcher_Created;
			_downloadFolderWatcher.Changed -= _downloadFolderWatcher_Changed;
			_downloadFolderWatcher.Deleted -= _downloadFolderWatcher_Deleted;
			_downloadFolderWatcher.Renamed -= _downloadFolderWatcher_Renamed;
			_downloadFolderWatcher.EnableRaisingEvents = false;
			_downloadFolderWatcher.Dispose();
		}

		#endregion
		#endregion
	}
}
