/*
 * Holds the editable organisation tree shown in OrgStructureWindow, along with the commands that
 * change it. The root list comes either from the org-members file or from a caller's sequence, and
 * each member is cloned on the way in. The window's tree view supplies the current selection. Each
 * add or edit goes through a modal OrgItemWindow, whose result is cloned into the tree or merged
 * back into the selected node. HasChanges tracks unsaved edits, and AskSaveChanges asks the user
 * whether to write the roots to the file before closing. A static helper seeds the file with one
 * member built from the current user when no file exists.
 */
using Converter;
using Converter.Data;
using MonitoringInput.ExternalData;
using Shared.Base;
using Shared.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MonitoringInput.OrgStructure
{
    public class OrgStructureViewModel : BasePropertyChanged
    {
        private OrgStructureWindow _owner;
        /// <summary>
        /// Root level of the tree; nested members live in each member's Children collection.
        /// </summary>
        private ObservableCollection<OrgMember> _orgMembers;
        private ListCollectionView _orgMembersView;
        public ObservableCollection<OrgMember> OrgMembers
        {
            get { return _orgMembers; }
            // The setter hooks the collection's change event and takes its default view with an
            // ascending StartedAtView sort, so the tree shows roots oldest first. Only root-level
            // adds and removes reach OrgMembers_CollectionChanged; changes inside Children are
            // flagged by the commands themselves.
            set
            {
                _orgMembers = value;
                RaisePropertyChanged("OrgMembers");
                if (OrgMembers != null)
                {
                    OrgMembers.CollectionChanged += OrgMembers_CollectionChanged;
                    OrgMembersView = CollectionViewSource.GetDefaultView(OrgMembers) as ListCollectionView;
                    OrgMembersView.SortDescriptions.Add(new SortDescription("StartedAtView", ListSortDirection.Ascending));
                }
            }
        }
        public ListCollectionView OrgMembersView
        {
            get { return _orgMembersView; }
            set 
            {
                _orgMembersView = value;
                RaisePropertyChanged("OrgMembersView");
            }
        }
        public OrgMember SelectedOrgMember
        {
            // Read live from the tree view on each access, so it follows the current selection and
            // is null when nothing is selected or the selected item is not an OrgMember.
            get { return _owner.treeView.SelectedItem as OrgMember; }
        }
        private bool _hasChanges = false;
        public bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                _hasChanges = value;
                RaisePropertyChanged("HasChanges");
            }
        }
        #region .ctor

        /// <summary>
        /// Set only by the second constructor; the first keeps the default of true.
        /// </summary>
        bool _canChangeData = true;

        /// <summary>
        /// Full editing mode: creates all five commands and fills the roots from the org-members
        /// file.
        /// </summary>
        public OrgStructureViewModel(OrgStructureWindow owner)
        {
            _owner = owner;
            OrgMembers = new ObservableCollection<OrgMember>();

            AddRootNodeCommand = new DelegateCommand(onAddRootNodeCommand, canAddRootNodeCommand);
            AddNodeCommand = new DelegateCommand(onAddNodeCommand, canAddNodeCommand);
            EditNodeCommand = new DelegateCommand(onEditNodeCommand, canEditNodeCommand);
            RemoveNodeCommand = new DelegateCommand(onRemoveNodeCommand, canRemoveNodeCommand);
            ExitCommand = new DelegateCommand(onExitCommand, canExitCommand);
            loadFromFile();
        }

        /// <summary>
        /// Builds from the caller's members instead of the file and creates only the edit and exit
        /// commands. The add and remove commands stay null, which is why the selection handler and
        /// the window's key handler check them before use.
        /// </summary>
        public OrgStructureViewModel(OrgStructureWindow owner, IEnumerable<OrgMember> orgMembers, bool canChangeData)
        {
            _owner = owner;
            OrgMembers = new ObservableCollection<OrgMember>();
            _canChangeData = canChangeData;
            EditNodeCommand = new DelegateCommand(onEditNodeCommand, canEditNodeCommand);
            ExitCommand = new DelegateCommand(onExitCommand, canExitCommand);

            // Each Add raises CollectionChanged and sets HasChanges, so the flag is cleared after
            // the copy to start clean.
            foreach (var orgMember in orgMembers)
                OrgMembers.Add(orgMember.Clone());
            HasChanges = false;
            
        }
        #endregion

        private void loadFromFile()
        {
            // With no file nothing is added and HasChanges keeps its initial false.
            if (File.Exists(ConfigHelper.OrgMembersFileName))
            {
                IEnumerable<OrgMember> orgMembers = OrgMember.LoadFromFile(ConfigHelper.OrgMembersFileName);
                if (orgMembers != null)
                {
                    foreach (var orgMember in orgMembers)
                        OrgMembers.Add(orgMember.Clone());
                }
                // Reset because the adds above marked the model as changed.
                HasChanges = false;
            }
        }

        #region Add member
        public DelegateCommand AddRootNodeCommand { get; set; }

        /// <summary>
        /// Opens an empty member dialog; on OK a clone of the dialog's member becomes a new root
        /// and is selected.
        /// </summary>
        void onAddRootNodeCommand(object data)
        {
            OrgItemWindow window = new OrgItemWindow();
            window.Owner = _owner;
            OrgItemViewModel viewModel = new OrgItemViewModel(window);
            window.ViewModel = viewModel;
            window.ShowDialog();
            if (viewModel.Result == MessageBoxResult.OK)
            {
                HasChanges = true;
                OrgMember newMember = viewModel.OrgMember.Clone();
                // Adding to the root list also fires OrgMembers_CollectionChanged.
                OrgMembers.Add(newMember);
                newMember.IsSelected = true;

                // Moves focus to the new node's container; ContainerFromItem returns null if the
                // tree has not generated it yet, and then focus is left alone.
                _owner.Dispatcher.Invoke(new Action(() =>
                {
                    TreeViewItem item = _owner.treeView.ItemContainerGenerator.ContainerFromItem(newMember) as TreeViewItem;
                    if (item != null)
                        item.Focus();
                }));
}
        }

        bool canAddRootNodeCommand(object data)
        {
            return true;
        }

        public DelegateCommand AddNodeCommand { get; set; }

        /// <summary>
        /// Adds a child under the selected member through the same dialog used for a root add.
        /// </summary>
        void onAddNodeCommand(object data)
        {
            if (SelectedOrgMember == null)
                return;

            OrgItemWindow window = new OrgItemWindow();
            window.Owner = _owner;
            OrgItemViewModel viewModel = new OrgItemViewModel(window);
            window.ViewModel = viewModel;
            window.ShowDialog();
            if (viewModel.Result == MessageBoxResult.OK)
            {
                HasChanges = true;

                // A member may have no Children collection, so one is created for its first child.
                if (SelectedOrgMember.Children == null)
                    SelectedOrgMember.Children = new ObservableCollection<OrgMember>();

                OrgMember newMember = viewModel.OrgMember.Clone();
                SelectedOrgMember.Children.Add(newMember);
                // The parent is expanded so the new child is visible and can get a container to
                // focus. Every use of SelectedOrgMember comes before the new member is selected,
                // since the property reads the tree's current selection, which can move once the
                // child is selected.
                if (!SelectedOrgMember.IsExpanded)
                    SelectedOrgMember.IsExpanded = true;
                newMember.IsSelected = true;
                _owner.Dispatcher.Invoke(new Action(() =>
                {
                    TreeViewItem item = _owner.treeView.ItemContainerGenerator.ContainerFromItem(newMember) as TreeViewItem;
                    if (item != null)
                        item.Focus();
                }));
            }
        }

        bool canAddNodeCommand(object data)
        {
            return SelectedOrgMember != null;
        }
        #endregion

        #region Edit member
        public DelegateCommand EditNodeCommand { get; set; }

        void onEditNodeCommand(object data)
        {
            if (SelectedOrgMember == null)
                return;

            OrgItemWindow window = new OrgItemWindow();            
            window.Owner = _owner;
            // The dialog edits a clone, so Cancel leaves the live node untouched; on OK, Merge
            // copies the dialog's result onto the node already in the tree.
            OrgItemViewModel viewModel = new OrgItemViewModel(window, SelectedOrgMember.Clone(), false);
            window.ViewModel = viewModel;
            

            window.ShowDialog();
            if (viewModel.Result == MessageBoxResult.OK)
            {
                HasChanges = true;
                SelectedOrgMember.Merge(viewModel.OrgMember);
            }
        }

        bool canEditNodeCommand(object data)
        {
            return SelectedOrgMember != null;
        }
        #endregion

        #region Remove member
        public DelegateCommand RemoveNodeCommand { get; set; }

        void onRemoveNodeCommand(object data)
        {
            if (SelectedOrgMember == null)
                return;

            // Finds whichever collection, the root list or some member's Children, directly holds
            // the selection; null means it is not in this tree and nothing is removed.
            ObservableCollection<OrgMember> memberToRemove = findContainsCollection(OrgMembers, SelectedOrgMember);
            if (memberToRemove == null)
                return;

            MessageBoxResult result = MessageBox.Show("Вы уверены, что хотите удалить выбранный элемент?", 
                                                     "MonitoringInput", 
                                                     MessageBoxButton.YesNo, 
                                                     MessageBoxImage.Question, 
                                                     MessageBoxResult.Yes);
            // Only an explicit No aborts; Yes is the default button.
            if (result == MessageBoxResult.No)
                return;

            memberToRemove.Remove(SelectedOrgMember);

            // Set explicitly because removing from a nested Children collection does not reach the
            // root collection's change handler.
            HasChanges = true;
        }

        bool canRemoveNodeCommand(object data)
        {
            return SelectedOrgMember != null;
        }
        #endregion

        #region Exit

        public DelegateCommand ExitCommand { get; set; }
        void onExitCommand(object data)
        {
            // Closing the window afterwards runs OnClosing, which finds HasChanges already cleared
            // and does not prompt again.
            if (AskSaveChanges())
                _owner.Close();
        }

        /// <summary>
        /// Returns whether the caller may go on closing. Yes writes the root list to the
        /// org-members file and No discards the edits; both clear HasChanges. Cancel, or dismissing
        /// the box, returns false and keeps the changes. The write always targets
        /// ConfigHelper.OrgMembersFileName, whichever constructor built the model.
        /// </summary>
        public bool AskSaveChanges()
        {
            if (HasChanges)
            {
                MessageBoxResult result = MessageBox.Show("Данные были изменены. Сохранить изменения?",
                                                         "MonitoringInput",
                                                         MessageBoxButton.YesNoCancel,
                                                         MessageBoxImage.Question,
                                                         MessageBoxResult.Yes);
                if (result == MessageBoxResult.Yes)
                {
                    OrgMember.SaveToFile(OrgMembers, ConfigHelper.OrgMembersFileName);
                    HasChanges = false;
                    return true;
                }
                else if (result == MessageBoxResult.No)
                {
                    HasChanges = false;
                    return true;
                }
                else
                    return false;
            }
            else
                return true;
        }

        bool canExitCommand(object data)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Depth-first search for the collection that directly contains searchItem, checking each
        /// level before descending. Example: roots [A, B] with B.Children [C]; searching for C
        /// misses the roots, skips A if it has no children, and returns B.Children. Returns null
        /// when no level contains the item.
        /// </summary>
        ObservableCollection<OrgMember> findContainsCollection(ObservableCollection<OrgMember> collection, OrgMember searchItem)
        {
            if (collection.Contains(searchItem))
                return collection;
            else
            {
                foreach (var item in collection)
                {
                    if (item.Children != null)
                    {
                        var result = findContainsCollection(item.Children, searchItem);
                        if (result != null)
                            return result;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Called by the window on every tree selection change, so controls bound to these commands
        /// re-query CanExecute. The null checks cover the commands the second constructor never
        /// creates; EditNodeCommand exists in both modes.
        /// </summary>
        public void OnTreeItemSelectionChanged()
        {
            if (AddRootNodeCommand != null)
                AddRootNodeCommand.RaiseCanExecuteChanged();
            if (AddNodeCommand != null)
                AddNodeCommand.RaiseCanExecuteChanged();
            if (RemoveNodeCommand != null)
                RemoveNodeCommand.RaiseCanExecuteChanged();
            EditNodeCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Fires for root-level adds and removes only.
        /// </summary>
        void OrgMembers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HasChanges = true;
        }

        /// <summary>
        /// Serialises TryFillDefaultValues so concurrent callers in this process cannot both pass
        /// the file check and then both write.
        /// </summary>
        private static object __locker = new object();

        /// <summary>
        /// Writes a default file holding one root member built from the current user's organisation
        /// name, post and rank, with a start time of now; does nothing if the file already exists.
        /// </summary>
        public static void TryFillDefaultValues()
        {
            lock (__locker)
            {
                if (File.Exists(ConfigHelper.OrgMembersFileName))
                    return;

                ObservableCollection<OrgMember> orgMembers = new ObservableCollection<OrgMember>();
                OrgMember member = new OrgMember()
                {
                    FullName = CurrentUser.Instance.OrganizationName,
                    Post = CurrentUser.Instance.ResponsiblePost,
                    Rank = CurrentUser.Instance.Rank,
                    StartedAt = DateTime.Now
                };

                if (CurrentUser.Instance.Phones.Any())
                {
                    // Each of the user's phones, and below each email, is copied with a fixed type
                    // label.
                    foreach (var userPhone in CurrentUser.Instance.Phones)
                        member.PhoneCollection.Add(
                            new Phone()
                            {
                                Value = userPhone.Value,
                                DataType = "Рабочий"
                            }
                    );
                }
                if (CurrentUser.Instance.Emails.Any())
                {
                    foreach (var userEmail in CurrentUser.Instance.Emails)
                        member.EmailCollection.Add(
                            new Email()
                            {
                                Value = userEmail.Value,
                                DataType = "Рабочий"
                            }
                    );
                }

                orgMembers.Add(member);

                OrgMember.SaveToFile(orgMembers, ConfigHelper.OrgMembersFileName);
            }
        }
    }
}
