/*
 * Defines a per-file report-check result with progress counts, and a list window that forwards
 * user input to its view model. A static flag records whether the window is open: it is set after
 * the first render and cleared on close. Closing is refused while the view model's async check
 * runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Shared;


namespace MonitoringInput.Incoming
{
#region   [ProcessReportEnum]

    public class ReportCheckArg
    {
       public string FileName {get; set;}
       public CheckReportEnum CheckReport { get; set; }
       public string ErrorDescription { get; set; }
       public int CurrProgressValue { get; set; }
       public int TotalProgressValue { get; set; }
    }

#endregion

    /// <summary>
    /// Interaction logic for IncomingListWindow.xaml
    /// </summary>
    public partial class IncomingListWindow : Window
    {
        /// <summary>
        /// Static, so it is shared by all instances; it stays false between construction and first
        /// render.
        /// </summary>
        public static bool IsOpen { get; set; }

        public IncomingListViewModel ViewModel
        {
            // Yields null when DataContext is any other type.
            get { return DataContext as IncomingListViewModel; }
            set { DataContext = value; }
        }

        public IncomingListWindow()
        {
            InitializeComponent();
        }
         
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            IsOpen = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            IsOpen = false;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs  e)
        {
            if (ViewModel.IsAsyncCheckExecuting) e.Cancel = true;
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var wrapper = (sender as ListViewItem).Content as MonitoringInput.Wrappers.CommonWrapper;
            if (wrapper == null) return;
            // An existing selection is kept, even when a different item was double-clicked.
            if (ViewModel.SelectedCommonWrapper == null) ViewModel.SelectedCommonWrapper = wrapper;
            ViewModel.Process_ListView_MouseDoubleClick(sender, e);
        }

        private void ListViewItem_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter triggers the move only when the command allows it; marking it handled stops
            // further routing.
            if ((e.Key == Key.Return) && (ViewModel.MoveToFolderCommand.CanExecute(null)))
            {
                ViewModel.MoveToFolderCommand.Execute(null);
                e.Handled = true;
            }
        }      
    }
}
