/*
 * Builds the list of recipients from a distribution XML file and sends a report template to the
 * ones the user checks. The template goes either once into a shared outgoing folder or as a
 * separate copy into each recipient's upload folder. The constructor reads both files up front,
 * and the Distribute command then chooses the branch from the folder mode. In both branches it
 * adds one entry per checked member to the local storage send list, saves once and closes the
 * owner window. InCommonFolder and InPersonalFolder are kept as opposites, so exactly one mode is
 * active at any time.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;
using Converter;
using Converter.Data;
using Converter.ExcelConvert;
using MonitoringInput.Distribute;
using Shared.Base;
using Shared.Command;

#endregion

namespace MonitoringInput.Distribute
{
    public class DistributeViewModel : BasePropertyChanged
    {
        /// <summary>
        /// The dialog that hosts this view model; the Distribute command closes it once a
        /// distribution has completed.
        /// </summary>
        private DistributeWindow _owner;
        private string _mTemplateFileName;
        private string _distributionFileName;
        /// <summary>
        /// The template XML is parsed once when the view model is built and is used only by the
        /// personal-folder branch, so edits made to the file after the dialog opens are not written
        /// out.
        /// </summary>
        private XElement _mTemplateElement;
        #region Свойства

        /// <summary>
        /// Sorted view over Members that the UI binds to; Members itself keeps the order of the
        /// distribution file.
        /// </summary>
        private ListCollectionView _membersView;

        public ListCollectionView MembersView
        {
            get { return _membersView; }
            set
            {
                _membersView = value;
                RaisePropertyChanged("MembersView");
            }
        }

        private ObservableCollection<Member> _members;

        public ObservableCollection<Member> Members
        {
            get { return _members; }
            set
            {
                _members = value;
                RaisePropertyChanged("Members");
            }
        }

        private Sender _sender;

        public Sender Sender
        {
            get { return _sender; }
            set
            {
                _sender = value;
                RaisePropertyChanged("Sender");
            }
        }

        private bool _inCommonFolder = true;

        public bool InCommonFolder
        {
            get { return _inCommonFolder; }
            set
            {
                if (_inCommonFolder == value)
                    return;
                _inCommonFolder = value;
                RaisePropertyChanged("InCommonFolder");
                // This assignment calls back into InPersonalFolder, which then tries to set this
                // property to the value it already has; the equality guard stops the loop. For
                // example, setting false stores false, sets InPersonalFolder to true, and that
                // setter's call with false returns at once.
                InPersonalFolder = !InCommonFolder;
            }
        }

        private bool _inPersonalFolder = false;

        public bool InPersonalFolder
        {
            get { return _inPersonalFolder; }
            set
            {
                if (_inPersonalFolder == value)
                    return;
                _inPersonalFolder = value;
                RaisePropertyChanged("InPersonalFolder");
                InCommonFolder = !InPersonalFolder;

            }
        }

        public DelegateCommand DistributeCommand { get; set; }

        /// <summary>
        /// Reads the folder mode and branches on it. An overwrite prompt answered No in the common
        /// branch returns before the window closes, so the user can try again. In the personal
        /// branch a refusal only skips that member.
        /// </summary>
        private void onDistributeCommand(object data)
        {
            if (InCommonFolder)
            {
                // The target keeps the template's own file name but lives in the shared down-level
                // outgoing folder; a template named report.xml lands as report.xml in that folder.
                string fileName = Path.Combine(ConfigHelper.OutgoingDownLevelFolder, Path.GetFileName(_mTemplateFileName));
                Template fakeTemplate;
                if (File.Exists(fileName))
                {
                    MessageBoxResult res = MessageBox.Show(string.Format("Файл {0} уже существует.\r\nЗаписать поверх существующего файла?", fileName),
                        "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    if (res == MessageBoxResult.No)
                        return;
                    // File.Delete fails on a read-only file, so the attributes are reset before
                    // the old copy is removed.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }
                // The file is copied byte for byte and no checksum is written, unlike the personal
                // branch.
                File.Copy(_mTemplateFileName, fileName);
                // The shared copy is parsed once. Each checked member then gets its own clone,
                // stamped with the current user's code as sender and the member's code as
                // recipient. With no member checked, the file is still created and the message is
                // still shown.
                fakeTemplate = Template.ParseFromFile(fileName);
                foreach (Member member in Members.Where(a => a.IsChecked))
                {
                    var clone = fakeTemplate.Clone() as Template;
                    clone.CodeFrom = ExternalData.CurrentUser.Instance.Code;
                    clone.CodeTo = member.Code;
                    LocalStorage.Storage.Instance.Templates.Send.Add(clone);
                }
                // Storage is saved once after all send entries have been added.
                LocalStorage.Storage.Instance.Save();
                MessageBox.Show(string.Format("Создан файл {0}.\r\nДля завершения операции отправьте файл выбранным получателям", fileName),
                    "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Members whose copy was not written (unknown code, or overwrite declined) get a
                // null name back and receive no send entry.
                foreach (Member member in Members.Where(a => a.IsChecked))
                {
                    string outgoingFileName = distributeToPersonal(member);
                    if (!string.IsNullOrEmpty(outgoingFileName))
                    {
                        Template fakeTemplate = Template.ParseFromFile(outgoingFileName);
                        fakeTemplate.CodeFrom = ExternalData.CurrentUser.Instance.Code;
                        fakeTemplate.CodeTo = member.Code;
                        LocalStorage.Storage.Instance.Templates.Send.Add(fakeTemplate.Clone() as Template);
                    }
                }
                LocalStorage.Storage.Instance.Save();
                // This message appears whether or not any member was skipped.
                MessageBox.Show(string.Format("Шаблон отчета успешно скопирован в подкаталоги каталога \"{0}\" для выбранных получателей.\r\n" +
                    "Для завершения операции отправьте файл выбранным получателям", ConfigHelper.OutgoingRootFolder),
                    "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            _owner.Close();
        }

        public DelegateCommand SelectAllCommand { get; set; }

        /// <summary>
        /// The command parameter must be a boxed bool; null or any other type makes the cast throw.
        /// </summary>
        private void onSelectAllCommand(object data)
        {
            foreach (Member member in Members)
                member.IsChecked = (bool)data;
        }

        private bool canSelectAllCommand(object data)
        {
            return true;
        }
        #endregion

        #region Конструктор

        public DistributeViewModel(DistributeWindow owner, string mTemplateFileName, string distributionFileName)
        {
            _owner = owner;
            _mTemplateFileName = mTemplateFileName;
            _distributionFileName = distributionFileName;
            // DistributeCommand gets no can-execute delegate; SelectAllCommand's always returns
            // true.
            DistributeCommand = new DelegateCommand(onDistributeCommand, null);
            SelectAllCommand = new DelegateCommand(onSelectAllCommand, canSelectAllCommand);
            // The sender needs ConfigHelper.UserId in Guid format, otherwise the Guid constructor
            // throws. Each of these steps throws if its file cannot be read or parsed.
            initSender();
            initMemberCollection(distributionFileName);
            initMtemplate(mTemplateFileName);
        }
        #endregion
        #region Методы

        private void initSender()
        {
            string senderId = ConfigHelper.UserId;
            string senderName = ConfigHelper.UserName;
            Sender = new Sender { Id = new Guid(senderId), Name = senderName };
        }

        private void initMtemplate(string mTemplateFileName)
        {
            string mt = Converter.Utils.ReadFile(mTemplateFileName);
            _mTemplateElement = XElement.Parse(mt);
        }

        private void initMemberCollection(string distributionFileName)
        {
            string s = Converter.Utils.ReadFile(distributionFileName);
            XElement element = XElement.Parse(s);
            Members = new ObservableCollection<Member>();
            // The default view is taken and sorted before items are added, so members appear in
            // the view by Name ascending as they are parsed.
            MembersView = CollectionViewSource.GetDefaultView(Members) as ListCollectionView;
            MembersView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            // Only direct children named Member are read; deeper elements are ignored.
            foreach (XElement memberElement in element.Elements("Member"))
                Members.Add(Member.Parse(memberElement, null));
        }
        /// <summary>
        /// Writes the template into one member's upload folder and returns the written path, or
        /// null when no copy was made.
        /// </summary>
        private string distributeToPersonal(Member m)
        {
            // The checked member is matched by Code against the configured distribution members,
            // and the first match supplies the upload folder. The parsed member itself carries no
            // folder.
            Member memberToDistribute = ConfigHelper.DistributeMembers.FirstOrDefault(a => a.Code == m.Code);
            if (memberToDistribute == null)
            {
                MessageBox.Show("Не найден участник распределения", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            string targetMemberDirName = memberToDistribute.UploadFolder.FullName;
            string fileName = Path.Combine(targetMemberDirName, Path.GetFileName(_mTemplateFileName));
            if (File.Exists(fileName))
            {
                MessageBoxResult res = MessageBox.Show(string.Format("Файл {0} уже существует.\r\nЗаписать поверх существующего файла?", fileName),
                    "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (res == MessageBoxResult.No)
                    return null;
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Delete(fileName);
            }
            // Writes the XML parsed at construction rather than copying the file, then stores a
            // checksum beside it.
            Converter.Utils.WriteFile(fileName, _mTemplateElement.ToString());
            Converter.Utils.SaveCheckSum(fileName);
            return fileName;
        }
        #endregion

    }
}
