/*
 * Backs the window that shows a received ticket about submitted data or a checked report, lets the
 * user accept it into local storage, and can find and open the report it refers to. Properties
 * derived from Ticket turn its type and source type into display text and flags. The Ticket setter
 * raises all of these at once. Opening the report runs on a BackgroundWorker that returns a file
 * path, an exception or null. The completion handler, raised on the UI thread, clears the busy
 * state and then shows either a ReportWindow or an error box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using Shared.Base;
using Shared.Command;
using Converter.Data;
using System.IO;
using Converter;
using LocalStorage;
using MonitoringInput.Wrappers;

namespace MonitoringInput.Incoming
{
    public class TicketViewViewModel: BasePropertyChanged
    {
        public TicketViewViewModel(TicketViewWindow owner, Ticket ticket, string fileName, bool isReadonly = false)
        {
            Result = MessageBoxResult.Cancel;
            // Commands are created before Ticket is assigned because the Ticket setter re-queries
            // OpenReportCommand; the setter also checks for a null command.
            AplyCommand = new DelegateCommand(onAplyCommand, canAplyCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
            OpenReportCommand = new DelegateCommand(onOpenReportCommand, canOpenReportCommand);
            IsReadonly = isReadonly;
            _owner = owner;
            Ticket = ticket;
            _fileName = fileName;
            
        }

        string _fileName;
        TicketViewWindow _owner;

        public bool IsReadonly
        {
            get { return _isReadonly; }
            set { _isReadonly = value; RaisePropertyChanged("IsReadonly", "CancelButtonCaption"); }
        }
        public string CancelButtonCaption
        {
            get { return IsReadonly ? "Закрыть" : "Отмена"; }
        }

        public string StatusBarText
        {
            get { return _statusBarText; }
            set { _statusBarText = value; RaisePropertyChanged("StatusBarText"); }
        }

        string _statusBarText;
        bool _isReadonly;


        Ticket _ticket;
        public Ticket Ticket
        {
            get { return _ticket; }
            set
            {
                _ticket = value;
                // Every property computed from Ticket is listed so that all their bindings refresh
                // together.
                RaisePropertyChanged("Ticket", "TicketTypeText", "IsSuccessTicket", "IsTemplateSource", "IsReportSource", "SourceName", "IsOpenReportEnable");
                if (OpenReportCommand != null)
                    OpenReportCommand.RaiseCanExecuteChanged();
            }
        }


        public bool IsOpenReportEnable
        {
            // Same test as IsReportSource; canOpenReportCommand uses this one to allow opening
            // only for report tickets.
            get { return Ticket.SourceDataType == SourceDataTypeEnum.Report; }
        }
        public String TicketTypeText
        {
            get 
            {
                // Any ticket type not listed yields an empty string.
                switch (Ticket.TicketType)
                {
                    case TicketTypeEnum.NotifyDataReceivedWithError:
                        return "Данные приняты с ошибкой";
                    case TicketTypeEnum.NotifyDataReceivedWithSuccess:
                        return "Данные приняты успешно";
                    case TicketTypeEnum.NotifyError:
                        return "Отчет проверен с ошибкой";
                    case TicketTypeEnum.NotifySuccess:
                        return "Отчет проверен успешно";

                    default:
                        return "";
                } 
            }
        }
        public bool IsSuccessTicket
        {
            get { return Ticket.TicketType == TicketTypeEnum.NotifyDataReceivedWithSuccess || Ticket.TicketType == TicketTypeEnum.NotifySuccess; }
        }
        public bool IsTemplateSource
        {
            get { return Ticket.SourceDataType == SourceDataTypeEnum.Template; }
        }
        public bool IsReportSource
        {
            get { return Ticket.SourceDataType == SourceDataTypeEnum.Report; }
        }
        

        public string SourceName
        {
            get 
            {
                if (Ticket.SourceDataType == SourceDataTypeEnum.Report)
                    return "Отчет";
                else if (Ticket.SourceDataType == SourceDataTypeEnum.Template)
                    return "Шаблон";
                else
                    return "Не определено";
                    
            }
        }

        public MessageBoxResult Result { get; set; }
        public DelegateCommand AplyCommand { get; set; }
        void onAplyCommand(object data)
        {
            Result = MessageBoxResult.OK;
            // Each apply adds a clone of the ticket to the received tickets and saves storage
            // immediately, before the window closes.
            Storage.Instance.Tickets.Receive.Add(Ticket.Clone() as Ticket);
            Storage.Instance.Save();
            _owner.Close();
        }
        bool canAplyCommand(object data)
        {
            return true;
        }

        public DelegateCommand CancelCommand { get; set; }
        void onCancelCommand(object data)
        {
            Result = MessageBoxResult.Cancel;
            _owner.Close();
        }
        bool canCancelCommand(object data)
        {
            return true;
        }

        

        public DelegateCommand OpenReportCommand { get; set; }
        void onOpenReportCommand(object data)
        {
            openReportAsync();
        }
        bool _isOpenReportExecuting = false;
        public bool IsOpenReportExecuting
        {
            get { return _isOpenReportExecuting; }
            set
            {
                _isOpenReportExecuting = value;
                RaisePropertyChanged("IsOpenReportExecuting");
                // The open-report command's availability depends on this flag, so it is re-queried
                // on every change.
                OpenReportCommand.RaiseCanExecuteChanged();
            }
        }

        void openReportAsync()
        {
            // Prevents a second search from starting while one is running; the command is also
            // disabled then.
            if (IsOpenReportExecuting)
                return;
            IsOpenReportExecuting = true;
            StatusBarText = "Поиск отчета...";
            _owner.Cursor = Cursors.Wait;
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork +=new System.ComponentModel.DoWorkEventHandler(openReportWorker_DoWork);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(openReportWorker_RunWorkerCompleted);
            // RunWorkerAsync returns at once; the outcome arrives in
            // openReportWorker_RunWorkerCompleted.
            worker.RunWorkerAsync();
        }
        void openReportWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The busy state is reset before the result is handled, so the command is available
            // again even if loading the found report throws.
            IsOpenReportExecuting = false;
            StatusBarText = null;
            _owner.Cursor = Cursors.Arrow;
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            // Each search uses a fresh worker, so its handlers are detached and the worker is
            // disposed here.
            worker.DoWork -= new System.ComponentModel.DoWorkEventHandler(openReportWorker_DoWork);
            worker.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(openReportWorker_RunWorkerCompleted);
            worker.Dispose();
            // DoWork sets Result to the matching file path, or to the caught exception, and leaves
            // it null when no file matched.
            if (e.Result != null && e.Result is string)
            {
                var fileName = e.Result.ToString();

                // The found .rptm file is loaded into a report object and shown modally, owned by
                // this window, for the current user.
                ReportData.ReportObj ro = new ReportObjLocal(fileName).ro;
                var reportWindow = new ReportWindow(ro, ExternalData.CurrentUser.Instance);
                reportWindow.Owner = this._owner;
                reportWindow.ShowDialog();
                return;
            }
            else if (e.Result != null && e.Result is Exception)
            {
                var exception = e.Result as Exception;
                MessageBox.Show(string.Format("Ошибка при поиске отчета:{0}\r\n{1}\r\n{2}", exception.Message, exception.InnerException, exception.StackTrace), 
                    "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else if (e.Result == null)
            {
                // A null result means all three search passes found no file with the ticket
                // report's Id.
                MessageBox.Show("Отчет для квитанции не найден", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
        }
        void openReportWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // The source data is used as a Report; the command is enabled only when
                // SourceDataType is Report.
                var report = Ticket.SourceData as Converter.Data.Report;
                Guid id = report.Id;
                // First pass: only report-folder files whose name contains report.CodeFrom, which
                // limits how many files are parsed before a match is found.
                var files = Directory.GetFiles(ConfigHelper.ReportFolder, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".rptm"
                  && Path.GetFileName(a).Contains(report.CodeFrom));
                foreach (var item in files)
                {
                    var report2 = CommonWrapper.ParseFromFile(item).Data as Converter.Data.Report;
                    if (report2.Id == report.Id)
                    {
                        e.Result = item;
                        return;
                    }
                }

                // Second pass: every .rptm file in the report folder, including those already
                // parsed in the first pass.
                files = Directory.GetFiles(ConfigHelper.ReportFolder, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".rptm");
                foreach (var item in files)
                {
                    var report2 = CommonWrapper.ParseFromFile(item).Data as Converter.Data.Report;
                    if (report2.Id == report.Id)
                    {
                        e.Result = item;
                        return;
                    }
                }


                // Last pass: the archive root and all its subfolders; if nothing matches here,
                // Result stays null.
                files = Directory.GetFiles(ConfigHelper.ArcFolderRoot, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".rptm");
                foreach (var item in files)
                {
                    var report2 = CommonWrapper.ParseFromFile(item).Data as Converter.Data.Report;
                    if (report2.Id == report.Id)
                    {
                        e.Result = item;
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception from file access or parsing is returned as the result rather than
                // thrown, so the completion handler can show its message and stack trace.
                e.Result = ex;
            }
            
        }
        bool canOpenReportCommand(object data)
        {
            // Enabled only for report tickets, and only while no search is running.
            return IsOpenReportEnable && !IsOpenReportExecuting;
        }
    }
}
