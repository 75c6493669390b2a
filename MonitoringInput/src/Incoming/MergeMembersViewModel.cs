/*
 * Shows a source member tree, a new member tree and the tree produced by
 * Member.MergeMembersRecursive side by side, and lets the user confirm the merge only when no
 * codes clash. The constructor fills three one-item collections, expands them once the dispatcher
 * gets to it, and runs the uniqueness check. That check sets IsUniqChecked, which enables or
 * disables OkCommand. Both commands set Result and close the owning window, so the caller reads
 * Result and MergedTree after the dialog has closed.
 */
using MonitoringInput.Distribute;
using Shared.Base;
using Shared.Command;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace MonitoringInput.Incoming
{
    public class MergeMembersViewModel : BasePropertyChanged
    {

        /// <summary>
        /// Window that both commands close; the view model holds it so it can end the dialog
        /// itself.
        /// </summary>
        private MergeMembersWindow _owner;

        /// <summary>
        /// Set to Cancel in the constructor, so closing the window in any way other than OkCommand
        /// reports Cancel.
        /// </summary>
        public MessageBoxResult Result { get; private set; }

        #region props

        #region SourceCollection : ObservableCollection<Member> - Исходные организации

        private ObservableCollection<Member> _sourceCollection;
        /// <summary>
        /// Исходные организации
        /// </summary>
        public ObservableCollection<Member> SourceCollection
        {
            get { return _sourceCollection; }
            set
            {
                _sourceCollection = value;
                RaisePropertyChanged("SourceCollection");
            }
        }

        #endregion

        #region NewCollection : ObservableCollection<Member> - Новые организации

        private ObservableCollection<Member> _newCollection;
        /// <summary>
        /// Новые организации
        /// </summary>
        public ObservableCollection<Member> NewCollection
        {
            get { return _newCollection; }
            set
            {
                _newCollection = value;
                RaisePropertyChanged("NewCollection");
            }
        }

        #endregion

        #region MergedCollection : ObservableCollection<Member> - Объединенные организации

        private ObservableCollection<Member> _mergedCollection;
        /// <summary>
        /// Объединенные организации
        /// </summary>
        public ObservableCollection<Member> MergedCollection
        {
            get { return _mergedCollection; }
            set
            {
                _mergedCollection = value;
                RaisePropertyChanged("MergedCollection");
            }
        }

        #endregion

        #region MergedTree : Member - Объединенное дерево

        /// <summary>
        /// Объединенное дерево
        /// </summary>
        public Member MergedTree { get; private set; }

        #endregion

        #region IsUniqChecked : bool - Шифры не пересекаются

        /// <summary>
        /// Set directly here rather than through the setter, because OkCommand does not exist yet
        /// when field initializers run.
        /// </summary>
        private bool _isUniqChecked = false;

        /// <summary>
        /// Шифры не пересекаются
        /// </summary>
        public bool IsUniqChecked
        {
            get { return _isUniqChecked; }
            set
            {
                _isUniqChecked = value;
                RaisePropertyChanged("IsUniqChecked");
                // OkCommand's CanExecute reads this flag, so the button state is refreshed
                // whenever the flag changes.
                OkCommand.RaiseCanExecuteChanged();
            }
        }


        #endregion

        #endregion

        #region команды
        #region OkCommand : DelegateCommand - Объединить

        /// <summary>
        /// Объединить
        /// </summary> 
        public DelegateCommand OkCommand { get; set; }

        private void onOkCommand(object data)
        {
            Result = MessageBoxResult.OK;
            _owner.Close();
        }

        private bool canOkCommand(object data)
        {
            return IsUniqChecked;
        }
        #endregion

        #region CancelCommand - отменить объединение
        /// <summary>
        /// отменить объединение
        /// </summary>
        public DelegateCommand CancelCommand { get; set; }

        private void onCancelCommand(object data)
        {
            Result = MessageBoxResult.Cancel;
            _owner.Close();
        }
        #endregion
        #endregion

        #region конструкторы
        public MergeMembersViewModel(MergeMembersWindow owner, Member sourceItem, Member newItem)
        {
            _owner = owner;
            Result = MessageBoxResult.Cancel;
            SourceCollection = new ObservableCollection<Member>();
            NewCollection = new ObservableCollection<Member>();
            MergedCollection = new ObservableCollection<Member>();
            // The commands must exist before checkUniqCodes runs, because setting IsUniqChecked
            // calls OkCommand.RaiseCanExecuteChanged.
            OkCommand = new DelegateCommand(new System.Action<object>(onOkCommand), new System.Func<object, bool>(canOkCommand));
            CancelCommand = new DelegateCommand(new System.Action<object>(onCancelCommand));

            SourceCollection.Add(sourceItem);
            NewCollection.Add(newItem);
            // The merged tree is computed once here; the dialog only displays it, and the caller
            // takes it from MergedTree.
            MergedTree = Member.MergeMembersRecursive(sourceItem, newItem);

            MergedCollection.Add(MergedTree);
            // Expansion is queued on the window's dispatcher, so it runs after the constructor
            // returns rather than on items that have only just been added.
            _owner.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Member.Execute(SourceCollection, a => a.IsExpanded = true);
                Member.Execute(NewCollection, a => a.IsExpanded = true);
                Member.Execute(MergedCollection, a => a.IsExpanded = true);
            }));

            // Runs during construction, so a clash warning appears before the dialog itself is
            // shown.
            checkUniqCodes();
        }
        #endregion

        /// <summary>
        /// Checks the merged tree against the rest of the stored member tree. It flattens the
        /// stored tree to non-removed members and takes the one whose Code equals the merged root's
        /// Code; Single throws if there are none or several. It then removes from the flat list
        /// every member that Member.Find returns for that item, so the part being replaced is not
        /// counted as a clash. Any remaining member that shares a Key with a node of the merged
        /// tree makes the check fail.
        /// </summary>
        private void checkUniqCodes()
        {
            ObservableCollection<Member> treeItems = Member.LoadCollection();
            ObservableCollection<Member> flatItems = Member.GetCollection(treeItems, a => !a.IsRemoved);
            var flatItem = flatItems.Single(a => a.Code == MergedTree.Code && !a.IsRemoved);
            foreach (var m in Member.Find(new[] { flatItem }, a => true))
                flatItems.Remove(m);
            var codes = isExistsCode(flatItems, MergedTree);
            if (codes.Any())
            {
                IsUniqChecked = false;
                // Lists the clashing codes separated by commas; a code repeats when several merged
                // nodes share the key of the same stored member.
                var msg = string.Format("В дереве организаций уже используются шифры организаций:\r\n{0}\r\nСлияние деревьев не возможно.", string.Join(",", codes.ToArray()));
                MessageBox.Show(msg, "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                IsUniqChecked = true;
            }
        }


        /// <summary>
        /// Visits the member and then each of its Children recursively, and returns the Code of
        /// every item in treeItems whose Key equals a visited node's Key. Matching is by Key, while
        /// the result holds Codes. An empty list means no clash. Example: a root with two children
        /// checks three keys; if one child's key matches one stored item, the result holds exactly
        /// that item's Code.
        /// </summary>
        private System.Collections.Generic.IEnumerable<string> isExistsCode(ObservableCollection<Member> treeItems, Member member)
        {
            System.Collections.Generic.List<string> l = new System.Collections.Generic.List<string>();
            var k = treeItems.Where(a => a.Key == member.Key);
            if (k.Any())
                l.AddRange(k.Select(a => a.Code));
            foreach (var f in member.Children)
            {
                var r = isExistsCode(treeItems, f);
                if (r.Any())
                    l.AddRange(r);
            }
            return l;
        }
    }
}
