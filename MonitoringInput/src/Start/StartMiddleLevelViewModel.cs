/*
 * Start view model for the Middle level. On top of the base level view model, it adds one command
 * that builds a data update pack. The command runs a selection dialog and stops unless it returns
 * OK. It then generates the pack file name, asks before overwriting an existing file, writes the
 * pack and shows the file name to the user. Any exception along the way is logged and reported in
 * a message box.
 */
using System;
using Shared.Command;
using MonitoringInput.Dialogs;
using System.Windows;
using MonitoringInput.UpdatePack;
using System.IO;

namespace MonitoringInput.Start
{
    /// <summary>
    /// Представление данных для <see cref="StartMiddleLevelWindow"/>
    /// </summary>
    public class StartMiddleLevelViewModel : BaseLevelViewModel<StartMiddleLevelWindow>
    {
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
                // A result other than OK, including closing the dialog, ends the command with
                // nothing written.
                if (vm.Result != MessageBoxResult.OK)
                    return;
                string fileName = PackMemberWrapper.GenerateDataPackFileName();
                if (File.Exists(fileName))
                {
                    MessageBoxResult r = MessageBox.Show(string.Format("Файл \"{0}\" уже существует.\r\nПерезаписать его?", fileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (r == MessageBoxResult.No)
                        return;
                    // Attributes are reset to Normal first so that a read-only file can still be
                    // deleted.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }
                // Builds the pack from the selection held by the dialog's view model after it
                // closed.
                PackMemberWrapper.MakeDataPack(vm.PackMemberWraperCollection, fileName);

                MessageBoxWindow.Show(_owner, string.Format("Сформирован файл \"{0}\".\r\n\r\n" +
                    "Для завершения операции отправьте созданный файл на нижележащие уровни.", fileName), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK,  fileName);

            }
            catch (Exception ex)
            {
                // The catch covers the dialog, the file deletion and the pack build alike.
                Logger.Instance.Save(ex);
                MessageBox.Show(string.Format("Ошибка формирования пакета обновления.\r\nОшибка:\r\n{0}\r\nStackTrace:\r\n{1}", ex.Message, ex.StackTrace), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        private bool canMakeDataUpdatePackCommand(object data)
        {
            // Follows the base IsCommandsEnable flag, so the command is disabled whenever the base
            // turns commands off.
            return IsCommandsEnable;
        }
        #endregion

        #region public StartMiddleLevelViewModel(StartMiddleLevelWindow owner) : base(owner)
        /// <summary>
        /// Конструктор представления данных для 
        /// <see cref="StartMiddleLevelWindow"/>
        /// </summary>
        /// <param name="owner">Окно, для которого предназначено
        /// представление данных</param>
        public StartMiddleLevelViewModel(StartMiddleLevelWindow owner)
            : base(owner, AppLevelEnum.Middle)
        {
            // Registered after the base constructor has run.
            MakeDataUpdatePackCommand = new DelegateCommand(new Action<object>(onMakeDataUpdatePackCommand), new Func<object,bool>(canMakeDataUpdatePackCommand));
        }
        #endregion
    }
}
