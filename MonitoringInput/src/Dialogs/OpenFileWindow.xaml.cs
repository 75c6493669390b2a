/*
 * Code-behind for a modal file-picking window whose logic lives in OpenFileViewModel, which is
 * held as the DataContext. The static Show and SelectMany methods build the window and its view
 * model, run ShowDialog under a shared lock and return the view model's Result once the dialog
 * closes. The two differ only in list selection mode and in the optional fileNames entries that
 * SelectMany passes on. While the window is open, column-header clicks, item double-clicks and
 * column filter events are forwarded to the view model. Closing is refused until the view model
 * reports IsEnable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Monitoring.Common.Controls.ListViewColumn;
using Shared.Event;

namespace MonitoringInput.Dialogs
{
    /// <summary>
    /// Carries two collections of file names, one for templates and one for reports.
    /// </summary>
    public class RemindeNewRepportSoonArg
    {
        public IEnumerable<string> TemplateFileNames { get; set; }
        public IEnumerable<string> ReportFileNames { get; set; }
    }

    public partial class OpenFileWindow : Window
    {
        /// <summary>
        /// Shared by Show and SelectMany, so only one thread at a time can be inside a dialog call.
        /// Monitor locks are re-entrant, so a nested call on the same thread during ShowDialog
        /// still enters.
        /// </summary>
        private static object __locker = new object();

        public OpenFileViewModel ViewModel
        {
            // Returns null when DataContext is unset or holds another type, which is why the
            // filter handlers check for null.
            get => DataContext as OpenFileViewModel;
            set => DataContext = value;
        }

        public OpenFileWindow()
        {
            InitializeComponent();
        }

        /*Для того чтобы нельзя было закрывать окно*/
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The view model decides when closing is allowed. Every close attempt, including the
            // title bar button, is cancelled while IsEnable is false.
            if (!ViewModel.IsEnable)
                e.Cancel = true;
            else
                e.Cancel = false;
        }

        /// <summary>
        /// Объявление диалога открытия файла
        /// </summary>
        /// <param name="owner">Владелец окна</param>
        /// <param name="rootFolder">Рабочий каталог</param>
        /// <param name="extensions">Расширения файлов для отбора</param>
        /// <param name="searchOption">Поиск по подкаталогам</param>
        /// <param name="windowTitle">Заголовок окна</param>
        /// <param name="openFileViewType">Тип открытия файла</param>
        /// <param name="isShowByCurrentUser">Список открываемых файлов только для текущего пользователя\самого обычного(для открытия удаленных\архивных)</param>
        /// <returns>Параметры открываемого файла</returns>
        public static OpenFileData Show(Window owner, string rootFolder, IEnumerable<string> extensions, System.IO.SearchOption searchOption, string windowTitle, OpenFileViewTypeEnum openFileViewType, bool isShowByCurrentUser = false)
        {
            lock (__locker)
            {

                OpenFileWindow window = new OpenFileWindow();
                // The view model receives the window itself, and Single selection lets only one
                // list item be chosen.
                var viewModel = new OpenFileViewModel(window, rootFolder, extensions, searchOption, windowTitle, openFileViewType, isShowByCurrentUser,SelectionMode.Single);
                // DataContext is set before ShowDialog, so bindings and OnClosing see the view
                // model from the start.
                window.ViewModel = viewModel;
                window.Owner = owner;
                // Blocks until the window closes, so Result is read only after the user has
                // finished.
                window.ShowDialog();
                return viewModel.Result;
            }
        }

        /// <summary>
        /// Объявление диалога открытия файла
        /// </summary>
        /// <param name="owner">Владелец окна</param>
        /// <param name="rootFolder">Рабочий каталог</param>
        /// <param name="extensions">Расширения файлов для отбора</param>
        /// <param name="searchOption">Поиск по подкаталогам</param>
        /// <param name="windowTitle">Заголовок окна</param>
        /// <param name="openFileViewType">Тип открытия файла</param>
        /// <param name="isShowByCurrentUser">Список открываемых файлов только для текущего пользователя\самого обычного(для открытия удаленных\архивных)</param>
        /// <returns>Параметры открываемых файлов</returns>
        public static OpenFileData SelectMany(Window owner, string rootFolder, IEnumerable<string> extensions, System.IO.SearchOption searchOption, string windowTitle, OpenFileViewTypeEnum openFileViewType, bool isShowByCurrentUser = false, IEnumerable<FileSelectionData> fileNames = null)
        {
            lock (__locker)
            {

                OpenFileWindow window = new OpenFileWindow();
                // Same construction as Show, but with Extended selection, which allows several
                // items, and with the optional fileNames passed through.
                var viewModel = new OpenFileViewModel(window, rootFolder, extensions, searchOption, windowTitle, openFileViewType, isShowByCurrentUser, SelectionMode.Extended,fileNames);
                window.ViewModel = viewModel;
                window.Owner = owner;
                window.ShowDialog();
                return viewModel.Result;
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click sender and arguments go to the view model unchanged.
            ViewModel.ProcessListViewDoubleClick(sender,e);
        }

        #region Сортировка шаблонов

        private void reportColumnNameType_Click(object sender, RoutedEventArgs e)
        {
            // Report column handlers sort only when the click came from the filtered header
            // itself, so clicks routed up from elements inside it are ignored. The string is a
            // property path on the list items.
            if(e.Source is GridViewColumnHeaderFiltered)
                ViewModel.AddSortDescription("DocTypeText");
        }

        private void reportColumnNameSender_Click(object sender, RoutedEventArgs e)
        {
            // The report sender column sorts by Data.CodeFrom, whereas the template sender column
            // uses Data.NameFrom.
            if (e.Source is GridViewColumnHeaderFiltered)
                ViewModel.AddSortDescription("Data.CodeFrom");
        }

        private void reportColumnNameReceiver_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source is GridViewColumnHeaderFiltered)
                ViewModel.AddSortDescription("Data.NameTo");
        }

        private void reportColumnNameSendAt_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source is GridViewColumnHeaderFiltered)
                ViewModel.AddSortDescription("Data.SendDate");
        }

        private void reportColumnNameReportsYear_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source is GridViewColumnHeaderFiltered)
                ViewModel.AddSortDescription("Data.Year");
        }
        private void reportColumnNameAccountingPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source is GridViewColumnHeaderFiltered)
                ViewModel.AddSortDescription("Data.Period.Interval.Name");
        }
        private void reportColumnNameDataFullName_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other report handlers, this one has no source check, so any click routed
            // here sorts.
            ViewModel.AddSortDescription("Data.FullName");
        }

        private void templateColumnNameDataFullName_Click(object sender, RoutedEventArgs e)
        {
            // Template column handlers sort on every click routed to them, without checking the
            // source.
            ViewModel.AddSortDescription("Data.FullName");
        }

        private void templateColumnNameType_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddSortDescription("DocTypeText");
        }

        private void templateColumnNameSender_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddSortDescription("Data.NameFrom");
        }

        private void templateColumnNameSendAt_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddSortDescription("Data.SendDate");
        }

        private void templateColumnNameStardetAt_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddSortDescription("Data.StartedAt");

        }
        private void templateColumnNameFileName_Click(object sender, RoutedEventArgs e)
        {
            // FileName is read from the list item itself rather than from its Data object.
            ViewModel.AddSortDescription("FileName");
        }

        #endregion
        #region Фильтрация шаблонов

        private void colFilterTest_FilterAccepted(object sender, ColFilterArg e)
        {
            // A null ViewModel drops the filter instead of throwing.
            if (ViewModel != null)
                ViewModel.AddFilter(e);
        }

        private void colFilterTest_FilterCleared(object sender, TEventArgs<string> e)
        {
            // Guarded the same way as FilterAccepted; only the event's string Data is passed on to
            // ClearFilter.
            if(ViewModel != null)
            ViewModel.ClearFilter(e.Data);
        }


        #endregion
    }
}
