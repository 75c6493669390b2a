/*
 * Lists the files of the incoming folder, oldest first, checks the received reports on a
 * BackgroundWorker, and takes the selected file in, opens it, or offers a ticket after taking it
 * in. The constructor loads the wrappers and starts the check. DoWork runs off the UI thread and
 * passes every state change through ReportProgress, so ProgressChanged updates the wrappers and
 * the take-in command on the UI thread. IsAsyncCheckExecuting is set before the worker starts and
 * cleared when it completes; while it is true, taking in and closing are disabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Converter;
using Converter.Data;
using LocalStorage;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using MonitoringInput.Outgoing;
using MonitoringInput.ResponseWindows;
using MonitoringInput.Wrappers;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.Incoming
{
    /// <summary>
    /// The files of the incoming folder: received reports are checked in the background, Enter
    /// takes the selected file in where its kind belongs, a double-click opens it.
    /// </summary>
    public class IncomingListViewModel : BasePropertyChanged, IDisposable
    {
        /// <summary>
        /// Parent of every dialog and message box opened here, and the window that ExitCommand
        /// closes.
        /// </summary>
        private IncomingListWindow _owner;

        #region Properties

        public ObservableCollection<CommonWrapper> CommonWrappers { get; private set; }

        private CommonWrapper _selectedCommonWrapper;
        public CommonWrapper SelectedCommonWrapper
        {
            get { return _selectedCommonWrapper; }
            // Both commands' can-execute depend on the selection, so they are refreshed on every
            // change.
            set
            {
                _selectedCommonWrapper = value;
                RaisePropertyChanged("SelectedCommonWrapper");
                MoveToFolderCommand.RaiseCanExecuteChanged();
                OpenCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _isAsyncCheckExecuting;
        /// <summary>
        /// The window cannot be closed, and nothing taken in, while reports are being checked.
        /// </summary>
        public bool IsAsyncCheckExecuting
        {
            get { return _isAsyncCheckExecuting; }
            // Refreshes only the take-in and exit commands; canOpenCommand ignores this flag, so
            // files can still be opened during the check.
            set
            {
                _isAsyncCheckExecuting = value;
                RaisePropertyChanged("IsAsyncCheckExecuting");
                MoveToFolderCommand.RaiseCanExecuteChanged();
                ExitCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Commands

        public DelegateCommand MoveToFolderCommand { get; set; }
        /// <summary>
        /// Relies on canMoveToFolderCommand for a non-null selection. The file leaves the list only
        /// after TakeIn and Storage.Save have both succeeded; if either throws, the file stays
        /// listed and the error is logged and shown.
        /// </summary>
        private void onMoveToFolderCommand(object data)
        {
            var w = SelectedCommonWrapper;
            // Requests are taken in by answering them.
            if (w.IsRequest || w.IsPermissionOnEmptyRequest)
            {
                open(w);
                return;
            }
            try
            {
                // If the sender is not found or the merge dialog is not confirmed, nothing is
                // taken in and the file stays listed.
                if (w.HasInvalidSubtree && !mergeSubtree(w))
                    return;
                IncomingHelper.TakeIn(w);
                Storage.Instance.Save();
                CommonWrappers.Remove(w);
                // Follow-ups depend on the kind: changed tree data gets a notice, reports and
                // templates get a ticket offer, and other kinds get nothing.
                if (w.IsChangeData)
                    MessageBox.Show(_owner, "В системе было обновлено дерево организаций.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
                else if (w.IsReport || w.IsTemplate)
                    createTicket(w);
            }
            catch (Exception ex)
            {
                Logger.Instance.Save(ex);
                MessageBox.Show(_owner, string.Format("Ошибка приема файла \"{0}\":\r\n{1}", w.FileName, ex.Message), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool canMoveToFolderCommand(object data)
        {
            var w = SelectedCommonWrapper;
            // Example: a report still Unchcked or InProcess passes this line but fails the test
            // below unless HasInvalidSubtree is set. Non-reports pass the test below at once.
            if (w == null || IsAsyncCheckExecuting || w.HasError || w.DocType == DocTypeEnum.Unknown) return false;
            // A report is taken in once checked: with errors in its data it goes in as well, to
            // be judged in the inspection of received reports.
            return !w.IsReport || w.CheckReportResult == CheckReportEnum.OK || w.CheckReportResult == CheckReportEnum.Error || w.HasInvalidSubtree;
        }

        public DelegateCommand OpenCommand { get; set; }
        private void onOpenCommand(object data)
        {
            open(SelectedCommonWrapper);
        }

        private bool canOpenCommand(object data)
        {
            // Most branches of open cast Data to the document type, so a wrapper without parsed
            // data is not opened.
            return SelectedCommonWrapper != null && SelectedCommonWrapper.Data != null;
        }

        public DelegateCommand ExitCommand { get; set; }
        private void onExitCommand(object data)
        {
            _owner.Close();
        }

        private bool canExitCommand(object data)
        {
            // Closing waits for the background check to end.
            return !IsAsyncCheckExecuting;
        }

        #endregion

        public IncomingListViewModel(IncomingListWindow owner)
        {
            _owner = owner;
            MoveToFolderCommand = new DelegateCommand(onMoveToFolderCommand, canMoveToFolderCommand);
            OpenCommand = new DelegateCommand(onOpenCommand, canOpenCommand);
            ExitCommand = new DelegateCommand(onExitCommand, canExitCommand);

            // Sorted by CreationDate, so the oldest file comes first.
            CommonWrappers = new ObservableCollection<CommonWrapper>(IncomingHelper.GetIncomingWrappers().OrderBy(a => a.CreationDate));
            // Must run after the commands exist, because the IsAsyncCheckExecuting setter calls
            // RaiseCanExecuteChanged on them.
            checkAsync();
        }

        public void Process_ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Goes through CanExecute, so a double-click obeys the same rules as the Open command.
            if (OpenCommand.CanExecute(null)) OpenCommand.Execute(null);
        }

        #region Open

        /// <summary>
        /// Shows the document in its window; a request, a response or a ticket that the window
        /// registers leaves the incoming folder.
        /// </summary>
        private void open(CommonWrapper w)
        {
            // The window is chosen by the first matching wrapper flag. Reports and templates are
            // loaded again from FullFileName rather than taken from Data.
            Window window = null;
            if (w.IsRequest)
            {
                var win = new RequestAndResponseWindow();
                win.ViewModel = new RequestAndResponseViewModel(win, (PwdRequest)w.Data);
                window = win;
            }
            else if (w.IsResponse)
            {
                var win = new ResponseViewWindow();
                win.ViewModel = new ResponseViewViewModel(win, (PwdResponse)w.Data);
                window = win;
            }
            else if (w.IsTicket)
            {
                var win = new TicketViewWindow();
                win.ViewModel = new TicketViewViewModel(win, (Ticket)w.Data, w.FullFileName);
                window = win;
            }
            else if (w.IsPermissionOnEmptyRequest)
            {
                var win = new ResponseOnEmptyReportSimpleWindow();
                win.ViewModel = new ResponseOnEmptyReportSimpleViewModel(win, (PermissionOnEmptyRequest)w.Data);
                window = win;
            }
            else if (w.IsPermissionOnEmptyResponses)
            {
                var win = new ResponseOnEmptyReportViewWindow();
                win.ViewModel = new ResponseOnEmptyReportViewViewModel(win, (PermissionOnEmptyResponse)w.Data);
                window = win;
            }
            else if (w.IsReport)
                window = new ReportWindow(new ReportObjLocal(w.FullFileName).ro, CurrentUser.Instance);
            else if (w.IsTemplate)
                window = new ModelWindow(new ReportData.ModelObj(w.FullFileName));

            // Kinds without a viewer, such as changed tree data, only get a summary of sender,
            // date and path.
            if (window == null)
            {
                MessageBox.Show(_owner, string.Format("{0}\r\nОтправитель: {1}\r\nДата: {2}\r\nФайл: {3}", w.DocTypeText, w.SenderText, w.CreationDateText, w.FullFileName),
                    "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            window.Owner = _owner;
            window.ShowDialog();

            // ShowDialog blocks until the window closes. Only a document the helper then reports
            // as registered, such as an answered request, is removed; closing without registering
            // leaves the file listed.
            if (IncomingHelper.IsRegistered(w))
            {
                IncomingHelper.RemoveIncomingFile(w);
                CommonWrappers.Remove(w);
            }
        }

        #endregion

        #region Take in

        /// <summary>
        /// A report whose sender's subtree is not in the working tree is taken in only after the
        /// subtree has been merged into it.
        /// </summary>
        private bool mergeSubtree(CommonWrapper w)
        {
            // The organisation is looked up by the sender code of the received file.
            var own = IncomingHelper.GetOwnMember(w.Data.CodeFrom);
            if (own == null)
            {
                MessageBox.Show(_owner, string.Format("В дереве организаций не найдена организация с шифром \"{0}\"", w.Data.CodeFrom), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            var win = new MergeMembersWindow();
            win.ViewModel = new MergeMembersViewModel(win, own, IncomingHelper.GetReportTree(w.FullFileName));
            win.Owner = _owner;
            win.ShowDialog();
            // Any result other than OK leaves the working tree unchanged and stops the take-in.
            if (win.ViewModel.Result != MessageBoxResult.OK)
                return false;
            IncomingHelper.ReplaceMember(win.ViewModel.MergedTree);
            return true;
        }

        /// <summary>
        /// Offers a ticket on the received report (to its sender) or template (to the level above).
        /// </summary>
        private void createTicket(CommonWrapper w)
        {
            // The recipient is the report's sender, or for a template the first non-transit parent
            // of the current user. Without one, no ticket is offered.
            Member memberTo = w.IsReport ? IncomingHelper.GetOwnMember(w.Data.CodeFrom) : Member.GetNotTransitParent(CurrentUser.Instance.Code);
            if (memberTo == null) return;
            if (MessageBox.Show(_owner, "Сформировать квитанцию о получении?", "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
                return;

            var win = new TicketCreateWindow();
            win.ViewModel = w.IsReport
                ? new TicketCreateViewModel(win, "Отчет получен", TicketTypeEnum.Deliver, w.Data, memberTo)
                : new TicketCreateViewModel(win, "Шаблон получен", TicketTypeEnum.TemplateDelivered, w.Data, memberTo);
            win.Owner = _owner;
            win.ShowDialog();
            if (win.ViewModel.Result != MessageBoxResult.OK)
                return;

            // A report's ticket goes to the sender's upload folder; a template's ticket goes to
            // the outgoing folder of the level above.
            var folder = w.IsReport ? memberTo.UploadFolder.FullName : ConfigHelper.OutgoingUpLevelFolder;
            var ticket = win.ViewModel.Ticket;
            // The ticket is written, recorded among the sent tickets and saved before the user is
            // told where the file is.
            ticket.SaveToFile(folder);
            Storage.Instance.Tickets.Send.Add(ticket);
            Storage.Instance.Save();
            MessageBox.Show(_owner, string.Format("Сформирован файл квитанции\r\n\"{0}\"\r\nДля завершения операции отправьте его по почте пользователю системы\r\n\"{1}\"", System.IO.Path.Combine(folder, ticket.FileName), ticket.NameTo),
                "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion

        #region Check

        /// <summary>
        /// Checks the received reports with a valid checksum one after another: first what needs
        /// no data (IncomingHelper.CheckReport), then the data itself (ReportObjLocal.ValidData).
        /// </summary>
        private void checkAsync()
        {
            // Only unchecked reports are queued. With none, the flag is never set and closing
            // stays enabled.
            var reports = CommonWrappers.Where(a => a.IsReport && a.CheckReportResult == CheckReportEnum.Unchcked).ToList();
            if (!reports.Any()) return;

            // ReportProgress throws unless WorkerReportsProgress is true.
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += checkWorker_DoWork;
            worker.ProgressChanged += checkWorker_ProgressChanged;
            worker.RunWorkerCompleted += checkWorker_RunWorkerCompleted;
            // Set before the worker starts, so take-in and exit are disabled from the first
            // progress message.
            IsAsyncCheckExecuting = true;
            worker.RunWorkerAsync(reports);
        }

        void checkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            // Reports are checked one at a time in list order.
            foreach (var w in (List<CommonWrapper>)e.Argument)
            {
                var fileName = w.FullFileName;
                // Marks the report InProcess before the check starts, so the list shows which file
                // is being checked.
                worker.ReportProgress(0, new ReportCheckArg { FileName = fileName, CheckReport = CheckReportEnum.InProcess });
                ReportCheckArg arg;
                try
                {
                    // The data itself is validated only when this first check returns OK.
                    arg = IncomingHelper.CheckReport(w);
                    if (arg.CheckReport == CheckReportEnum.OK)
                    {
                        // t.First and t.Second are passed on as the current and total progress of
                        // the data check.
                        var errors = ReportObjLocal.ValidData(fileName, t => worker.ReportProgress(0,
                            new ReportCheckArg { FileName = fileName, CheckReport = CheckReportEnum.InProcess, CurrProgressValue = t.First, TotalProgressValue = t.Second }));
                        // Any non-empty error text turns an OK result into Error.
                        if (!string.IsNullOrEmpty(errors))
                        {
                            arg.CheckReport = CheckReportEnum.Error;
                            arg.ErrorDescription = errors;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure marks only this report as Error; the loop goes on with the next
                    // one.
                    Logger.Instance.Save(ex);
                    arg = new ReportCheckArg { FileName = fileName, CheckReport = CheckReportEnum.Error, ErrorDescription = ex.Message };
                }
                // Sends the final state of each report, whatever path it took.
                worker.ReportProgress(0, arg);
            }
        }

        void checkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, where the worker was started, so wrappers and commands can be
            // changed here.
            var arg = (ReportCheckArg)e.UserState;
            var w = CommonWrappers.FirstOrDefault(a => a.FullFileName == arg.FileName);
            // A wrapper removed from the list meanwhile, for example by open, is skipped.
            if (w == null) return;
            w.CheckReportResult = arg.CheckReport;
            w.CheckReportErrorDescription = arg.ErrorDescription;
            // Messages without a total, such as the first InProcess mark, keep the progress values
            // already shown.
            if (arg.TotalProgressValue > 0)
            {
                w.TotalProgressValue = arg.TotalProgressValue;
                w.CurrProgressValue = arg.CurrProgressValue;
            }
            // Only the selected file's state affects the take-in command.
            if (w == SelectedCommonWrapper) MoveToFolderCommand.RaiseCanExecuteChanged();
        }

        void checkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set only if DoWork threw outside its per-report catch.
            if (e.Error != null) Logger.Instance.Save(e.Error);
            // Cleared even after an error, which enables closing and taking in again.
            IsAsyncCheckExecuting = false;
            ((BackgroundWorker)sender).Dispose();
        }

        #endregion

        /// <summary>
        /// Nothing is left to release: the window stays open until the check has ended, and the
        /// worker disposes itself when it completes.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
