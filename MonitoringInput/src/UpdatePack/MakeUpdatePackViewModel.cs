/*
 * Builds the checklist from which a user picks files for an update pack: the tree.xml file of the
 * system folder and every top-level file of the template folder, each group under a folder node.
 * Checking a file node notifies the view model, which re-evaluates whether OK is enabled. OK
 * requires at least one checked node anywhere in the tree. Closing sets Result, which the caller
 * reads after the window closes; it stays Cancel unless OK was pressed.
 */
#region Usings

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Shared.Base;
using Shared.Command;
using Converter;

#endregion

namespace MonitoringInput.UpdatePack
{
    /// <summary>
    /// Модель отображения клсса MakeUpdatePackWindow
    /// </summary>
    public class MakeUpdatePackViewModel : BasePropertyChanged
    {
        private MakeUpdatePackWindow _owner;

        #region Свойства

        private ObservableCollection<PackMemberWrapper> _packMemberWraperCollection;
        private ListCollectionView _packMemberWraperCollectionView;
        public ObservableCollection<PackMemberWrapper> PackMemberWraperCollection
        {
            get { return _packMemberWraperCollection; }
            set { _packMemberWraperCollection = value; RaisePropertyChanged("PackMemberWraperCollection"); }
        }
        public ListCollectionView PackMemberWraperCollectionView
        {
            get { return _packMemberWraperCollectionView; }
            set { _packMemberWraperCollectionView = value; RaisePropertyChanged("PackMemberWraperCollectionView"); }
        }
        public MessageBoxResult Result { get; private set; }

        #endregion

        #region Команды

        public DelegateCommand OkCommand { get; set; }
        private void onOkCommand(object data)
        {
            Result = MessageBoxResult.OK;
            _owner.Close();
        }
        private bool canOkCommand(object data) { return isAnyChecked(); }

        public DelegateCommand CancelCommand { get; set; }
        private void onCancelCommand(object data)
        {
            Result = MessageBoxResult.Cancel;
            _owner.Close();
        }
        private bool canCancelCommand(object data) { return true; }

        #endregion

        #region Конструктор
        public MakeUpdatePackViewModel(MakeUpdatePackWindow owner)
        {
            _owner = owner;
            // Cancel is the default, so closing the window any way other than through OK reports
            // Cancel.
            Result = MessageBoxResult.Cancel;
            PackMemberWraperCollection = new ObservableCollection<PackMemberWrapper>();
            // The default view of the collection is what the window displays, so top-level folder
            // nodes appear ordered by FullName.
            PackMemberWraperCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(PackMemberWraperCollection);
            PackMemberWraperCollectionView.SortDescriptions.Add(new SortDescription("FullName", ListSortDirection.Ascending));
            OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);

            loadCollection();
        }
        #endregion

        #region Работа с Collection

        private void loadCollection()
        {
            //Папка SystemFolder - только tree.xml
            loadFiles(ConfigHelper.SystemFolder, "SystemFolder",
                Directory.GetFiles(ConfigHelper.SystemFolder, "*", SearchOption.TopDirectoryOnly).Where(a => Path.GetFileName(a).ToLower() == "tree.xml").ToArray());

            //Папка TemplateFolder
            loadFiles(ConfigHelper.TemplateFolder, "TemplateFolder",
                Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.TopDirectoryOnly));
        }

        /// <summary>
        /// Adds one expanded, unchecked folder node named by the full folder path, with one child
        /// per file. keyFolder is the label stored on each file node and later written to the pack
        /// map; the folder node itself gets none.
        /// </summary>
        private void loadFiles(string folderName, string keyFolder, string[] fileNames)
        {
            //Добавляем папку
            PackMemberWrapper item01 = new PackMemberWrapper { FullName = folderName, IsFolder = true, IsExpanded = true, IsChecked = false };
            PackMemberWraperCollection.Add(item01);

            //Добавляем файлы
            foreach (string a in fileNames)
            {
                PackMemberWrapper item02 = new PackMemberWrapper { FullName = a, IsFolder = false, IsExpanded = false, IsChecked = false, KeyFolder = keyFolder };
                // Only file nodes are subscribed, so toggling a file refreshes the OK command's
                // enabled state.
                item02.IsCheckedChanged += new EventHandler(w_IsCheckedChanged);
                item01.Children.Add(item02);
            }
        }

        void w_IsCheckedChanged(object sender, EventArgs e)
        {
            OkCommand.RaiseCanExecuteChanged();
        }

        private bool isAnyChecked()
        {
            // Searches every level of the tree, folder nodes included.
            return PackMemberWrapper.Find(PackMemberWraperCollection, a => a.IsChecked).Any();
        }

        #endregion
    }
}
