using System;
using System.Windows;

namespace MonitoringInput.OrgStructure
{
    /// <summary>
    /// Edit and remove commands of the contact list dialog.
    /// </summary>
    public partial class EditContactCollectionViewModel<T>
    {
        #region EditItemCommand
        /// <summary>
        /// Opens the selected entry in the entry dialog. On OK a new entry takes its place, so a
        /// later Cancel of this dialog leaves the caller's entry objects as they were; a read-only
        /// list only shows the entry.
        /// </summary>
        private void onEditItemCommand(object data)
        {
            if (SelectedDataItem == null)
                return;

            EditContactItemWindow win = new EditContactItemWindow();
            win.Owner = _owner;
            EditContactItemViewModel viewmodel = new EditContactItemViewModel(win, "Изменение записи", Col1Name, Col2Name,
                _dataTypesString.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries),
                SelectedDataItem.Value, SelectedDataItem.DataType);
            win.ViewModel = viewmodel;

            win.ShowDialog();

            if (viewmodel.Result != MessageBoxResult.OK || IsReadOnly)
                return;

            T newData = new T();
            newData.Value = viewmodel.Value;
            newData.DataType = viewmodel.SelectedText;
            DataItems[DataItems.IndexOf(SelectedDataItem)] = newData;
            SelectedDataItem = newData;
        }
        #endregion

        #region RemoveItemCommand
        private void onRemoveItemCommand(object data)
        {
            DataItems.Remove(SelectedDataItem);
            SelectedDataItem = null;
        }

        private bool canRemoveItemCommand(object data)
        {
            return SelectedDataItem != null && !IsReadOnly;
        }
        #endregion
    }
}
