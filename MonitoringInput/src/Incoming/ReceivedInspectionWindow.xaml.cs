/*
 * Code-behind for the window that lists members and their received reports. Each column header
 * click passes one property path to ViewModel.AddSortDescription, so the view model owns all
 * sorting. A double-click on a row opens that member's last report through the view model's
 * command. Closing is blocked while ViewModel.FillMemberIsExecuting is true and otherwise needs
 * the user's confirmation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MonitoringInput.Wrappers;

namespace MonitoringInput.Incoming
{
	public partial class ReceivedInspectionWindow
	{
		/// <summary>
		/// Typed view of DataContext; the getter returns null if DataContext holds no
		/// ReceivedInspectionViewModel, and every handler below dereferences it without a check.
		/// </summary>
		public ReceivedInspectionViewModel ViewModel
		{
			get { return DataContext as ReceivedInspectionViewModel; }
			set { DataContext = value; }
		}

		public ReceivedInspectionWindow()
		{
			InitializeComponent();
		}

		private void MemberNameColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AddSortDescription("Data.Name");
		}

		private void MemberCodeColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AddSortDescription("Data.Code");
		}

		private void ReportSendDateColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AddSortDescription("LastReport.SendDate");
		}

		private void ReportCountColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AddSortDescription("ReportCount");
		}

		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Content is null or not a MemberWrapper for rows bound to other data, and the handler
			// then does nothing.
			var t = (sender as ListViewItem).Content as MemberWrapper;
			if (t == null) return;

			// An existing selection is kept, so the command acts on the selected member, which may
			// differ from the clicked row.
			if (ViewModel.SelectedMemberWrapper == null) ViewModel.SelectedMemberWrapper = t;
			// CanExecute is checked first, so a double-click does nothing when the command is
			// disabled.
			if (ViewModel.OpenLastReportCommand.CanExecute(null)) ViewModel.OpenLastReportCommand.Execute(null);
		}

		/// <summary>
		/// When the list gains focus, focus moves to the first selected row's container so keyboard
		/// navigation starts from the selection.
		/// </summary>
		private void lstMembers_GotFocus(object sender, RoutedEventArgs e)
		{
			ListViewItem item = null;
			foreach (var t in lstMembers.Items)
			{
				// ContainerFromItem returns null for rows with no generated container, so only
				// realized rows can be found here.
				var isel = lstMembers.ItemContainerGenerator.ContainerFromItem(t) as ListViewItem;
				if (isel != null && isel.IsSelected)
				{
					item = isel;
					break;
				}
			}

			// The IsFocused check keeps an already focused row from being focused again.
			if (item != null && !item.IsFocused) Dispatcher.Invoke(new Action(() => { item.Focus(); }));
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// While the member fill is running, the close is cancelled without asking.
			if (ViewModel.FillMemberIsExecuting)
			{
				e.Cancel = true;
				return;
			}

			// The dialog defaults to Yes; any answer other than Yes cancels the close.
			var result = MessageBox.Show("Вы подтверждаете закрытие окна \"Состояние принятых отчетов от нижележащего уровня\" ?",
				"Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
			if (result == MessageBoxResult.Yes)
				e.Cancel = false;
			else
				e.Cancel = true;
		}

		private void MemberHasitemsStatus_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AddSortDescription("HasLocalStorageActivityItems");
		}

		private void ErrorDescriptionColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AddSortDescription("ErrorDescriptionShort");
		}

		private void RevisionColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.AddSortDescription("LastReport.Revision");
		}
	}
}
