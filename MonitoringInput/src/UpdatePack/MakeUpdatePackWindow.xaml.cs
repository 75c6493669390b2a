/*
 * Holds the window for choosing update pack members, the tree node type that backs its checklist,
 * and static helpers that build the pack. A node keeps check, selection and expansion flags, a
 * path, and child nodes sorted by FullName; Find flattens the tree by a predicate. MakeDataPack
 * collects the checked nodes, copies each file under a new GUID name into a temporary folder,
 * writes files.xml mapping those names back to original names and key folders, and zips the folder
 * into the given archive.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using Shared.Command;
using Shared.Base;
using System.Collections.ObjectModel;
using MonitoringInput.ExternalData;
using Converter;
using Zip;

#endregion

namespace MonitoringInput.UpdatePack
{
    /// <summary>
    /// Interaction logic for MakeUpdatePackWindow.xaml
    /// </summary>
    public partial class MakeUpdatePackWindow : Window
    {
        #region Свойства

        public MakeUpdatePackViewModel ViewModel
        {
            get { return DataContext as MakeUpdatePackViewModel; }
            set { DataContext = value; }
        }
        #endregion

        #region Конструктор

        public MakeUpdatePackWindow()
        {
            InitializeComponent();
        }
        #endregion
    }

    public class PackMemberWrapper : BasePropertyChanged
    {
        public const string FILE_PREFIX = "обновление_данных";
        public const string FILE_EXTENTION = ".dpzip";
        public const string FILES_XML = "files.xml";

        /// <summary>
        /// Raised after every assignment to IsChecked, even when the value does not change, so
        /// subscribers such as the pack view model re-check their state each time.
        /// </summary>
        public event EventHandler IsCheckedChanged;
        private void raiseIsCheckedChanged()
        {
            if (IsCheckedChanged != null)
                IsCheckedChanged(this, null);
        }
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
                raiseIsCheckedChanged();
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; RaisePropertyChanged("IsSelected"); }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; RaisePropertyChanged("IsExpanded"); }
        }

        private bool _isFolder;
        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; RaisePropertyChanged("IsFolder"); }
        }

        private string _fullName;
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; RaisePropertyChanged("FullName"); }
        }
        public string KeyFolder { get; set; }
        /// <summary>
        /// Folder nodes show their full path. File nodes show only the file name, which is also the
        /// target name written to the pack map.
        /// </summary>
        public string Name { get { return IsFolder ? FullName : Path.GetFileName(FullName); } }

        private ObservableCollection<PackMemberWrapper> _children;
        private ListCollectionView _childrenView;
        public ObservableCollection<PackMemberWrapper> Children
        {
            get { return _children; }
            set { _children = value; RaisePropertyChanged("Children"); }
        }
        public ListCollectionView ChildrenView
        {
            get { return _childrenView; }
            set { _childrenView = value; RaisePropertyChanged("ChildrenView"); }
        }

        public PackMemberWrapper()
        {
            Children = new ObservableCollection<PackMemberWrapper>();
            // Each node gets its own default view, so its children are shown sorted by FullName
            // regardless of insertion order.
            ChildrenView = (ListCollectionView)CollectionViewSource.GetDefaultView(Children);
            ChildrenView.SortDescriptions.Add(new SortDescription("FullName", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Returns matches in pre-order: this node if it passes, then the matches of each child in
        /// turn, so a folder comes before its files. A new list is built on each call.
        /// </summary>
        public IEnumerable<PackMemberWrapper> Find(Func<PackMemberWrapper, bool> check)
        {
            List<PackMemberWrapper> ret = new List<PackMemberWrapper>();
            if (check(this)) ret.Add(this);
            foreach (PackMemberWrapper a in Children)
                ret.AddRange(a.Find(check));
            return ret;
        }

        #region Статические методы

        public static IEnumerable<PackMemberWrapper> Find(ObservableCollection<PackMemberWrapper> items, Func<PackMemberWrapper, bool> check)
        {
            lock (__locker)
            {
                List<PackMemberWrapper> ret = new List<PackMemberWrapper>();
                foreach (PackMemberWrapper a in items)
                    ret.AddRange(a.Find(check));
                return ret;
            }
        }
        /// <summary>
        /// Shared by all static helpers. Find is also called inside MakeDataPack while the lock is
        /// held, which works because a thread may re-enter a lock it already owns.
        /// </summary>
        static object __locker = new object();

        public static string GenerateDataPackFileName()
        {
            lock (__locker)
            {
                DateTime dt = DateTime.Now;
                // Produces FILE_PREFIX, then the year as four digits and month, day, hour, minute
                // and second as two digits each, then FILE_EXTENTION, inside the outgoing folder.
                // Two calls within the same second return the same name.
                string ret = Path.Combine(ConfigHelper.OutgoingDownLevelFolder, string.Format("{7}{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6}"
                    , dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, FILE_EXTENTION, FILE_PREFIX));
                return ret;
            }
        }

        /// <summary>
        /// Используемый формат для сжатия Zip
        /// FilesToCopy.zip
        /// --- Files.xml (Структура xml)
        /// 
        /// --- --- Files
        /// 
        /// --- --- --- G·U·I·D.dat
        /// --- --- --- G·U·I·D.dat
        /// --- --- --- G·U·I·D.dat         
        /// 
        /// </summary>
        /// <param name="itemsCollection"></param>
        public static void MakeDataPack(ObservableCollection<PackMemberWrapper> itemsCollection, string acrFileName)
        {
            lock (__locker)
            {
                List<PackMemberWrapper> items = Find(itemsCollection, a => a.IsChecked).ToList();
                // With nothing checked, the method returns before touching the disk, so no archive
                // is created.
                if (items.Count == 0) return;

                // A new GUID gives each run its own temporary folder under the system temp path.
                string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                try
                {
                    if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
                    Directory.CreateDirectory(tempDir);
                    string filesPath = Path.Combine(tempDir, "Files");
                    Directory.CreateDirectory(filesPath);

                    //Формируем маршрутную карту файлов
                    XElement root = new XElement("Root");
                    XElement filesXml = new XElement("FilesToCopy"
                        , new XAttribute("SenderCode", CurrentUser.Instance.Code)
                        , new XAttribute("SenderName", CurrentUser.Instance.OrganizationName)
                        );
                    root.Add(filesXml);

                    foreach (PackMemberWrapper a in items)
                    {//Копируем файл в пакет под уникальным именем
                        // Each copy gets a fresh GUID name, so files with the same name from
                        // different folders cannot collide inside Files.
                        string packetFileName = Path.Combine(filesPath, string.Format("{0}.dat", Guid.NewGuid().ToString()));
                        File.Copy(a.FullName, packetFileName);

                        //Добавляем информацию о файле в Файл карты
                        XElement fileXml = new XElement("File");
                        XAttribute packetFileNameAttr = new XAttribute("PacketFileName", Path.GetFileName(packetFileName));
                        fileXml.Add(packetFileNameAttr);
                        // The map links the GUID name back to the original file name and to the
                        // key folder label set when the checklist was built.
                        XAttribute targetFileName = new XAttribute("TargetFileName", a.Name);
                        fileXml.Add(targetFileName);
                        XAttribute keyFolderAttr = new XAttribute("KeyFolder", a.KeyFolder);
                        fileXml.Add(keyFolderAttr);
                        filesXml.Add(fileXml);
                    }

                    string filesXmlFileName = Path.Combine(tempDir, FILES_XML);
                    // files.xml sits at the root of the temporary folder, beside Files. Its Root
                    // element wraps FilesToCopy, which carries the sender's code and organization
                    // name.
                    Converter.Utils.WriteFile(filesXmlFileName, root.ToString());

                    //Создаем архив со всем содержимым (файлы пакета и карта файлов пакета)
                    Zip.Zip.ZipFiles(tempDir, acrFileName, null);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    try
                    {
                        // Cleanup runs whether packing succeeded or not. A failure to delete the
                        // temporary folder is swallowed so it does not replace the outcome of
                        // packing.
                        if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
                    }
                    catch (Exception) { }
                }
            }
        }
        #endregion
    }
}
