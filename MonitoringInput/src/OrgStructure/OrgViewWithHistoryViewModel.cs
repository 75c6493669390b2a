/*
 * Backs a view of organisation members over time. It clones the supplied members, shows them
 * newest first by StartedAtView, and flags the members that share the latest start time. On
 * construction it selects one member and focuses it. Opening the selected member shows it in
 * OrgItemWindow through the same item view model the editor uses.
 */
using Converter.Data;
using Shared.Base;
using Shared.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MonitoringInput.OrgStructure
{
    public class OrgViewWithHistoryViewModel : BasePropertyChanged
    {
        private OrgViewWithHistoryWindow _owner;
        private ObservableCollection<OrgMember> _orgMembers;
        private ListCollectionView _orgMembersView;
        public ObservableCollection<OrgMember> OrgMembers
        {
            get { return _orgMembers; }
            set
            {
                _orgMembers = value;
                RaisePropertyChanged("OrgMembers");
                if (OrgMembers != null)
                {
                    OrgMembersView = CollectionViewSource.GetDefaultView(OrgMembers) as ListCollectionView;
                    // Descending sort, the reverse of the editor, so the newest start comes first;
                    // no change tracking is hooked here.
                    OrgMembersView.SortDescriptions.Add(new SortDescription("StartedAtView", ListSortDirection.Descending));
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
            // Null-safe on the owner; otherwise it reads the tree's current selection the same way
            // the editor does.
            get { return _owner == null ? null : _owner.treeView.SelectedItem as OrgMember; }
        }

        

        #region OpenOrgMember

        public DelegateCommand OpenOrgMemberCommand { get; set; }
        void onOpenOrgMemberCommand(object data)
        {
            OrgItemWindow window = new OrgItemWindow();
            // Passes a clone, as the editor does, since Cancel disposes the member; the flag is
            // true (read-only), unlike the editor's false.
            window.ViewModel = new OrgItemViewModel(window, SelectedOrgMember.Clone(), true);
            window.Owner = _owner;            
            window.ShowDialog();
        }

        bool canOpenOrgMemberCommand(object data)
        {
            return true;
        }
        #endregion

        public OrgViewWithHistoryViewModel(OrgViewWithHistoryWindow owner, IEnumerable<OrgMember> orgMembers)
        {
            _owner = owner;
            // With a null sequence, OrgMembers stays null, so no view is created and nothing is
            // selected.
            if (orgMembers != null)
            {
                OrgMembers = new ObservableCollection<OrgMember>();
                foreach (var orgMember in orgMembers)
                    OrgMembers.Add(orgMember.Clone());

                // The latest start is taken from the clones, and every member whose StartedAtView
                // equals it exactly is passed to Make with a setter for IsLatest. Example: starts
                // t1, t2, t2 with t1 earlier gives t2, so both t2 members get the flag.
                OrgMember lastMember = OrgMembers.OrderBy(a => a.StartedAtView).LastOrDefault();
                if (lastMember != null)
                {
                    DateTime lastStartedAt = lastMember.StartedAtView;
                    var members = from orgMember in OrgMembers
                                  where orgMember.StartedAtView == lastStartedAt
                                  select orgMember;
                    foreach (var member in members)
                        member.Make((a) => a.IsLatest = true);
                }

                // FirstOrDefault walks the collection in input order, not the sorted view, so the
                // selected item is the first supplied member.
                OrgMember itemToSelect = OrgMembers.FirstOrDefault();
                if (itemToSelect != null)
                {
                    itemToSelect.IsSelected = true;
                    // Focus goes to the tree, then to the item's container if it has been
                    // generated.
                    _owner.Dispatcher.Invoke(new Action(() =>
                    {
                        _owner.treeView.Focus();
                        TreeViewItem item = _owner.treeView.ItemContainerGenerator.ContainerFromItem(itemToSelect) as TreeViewItem;
                        if (item != null)
                            item.Focus();
                    }));
                }
            }
            OpenOrgMemberCommand = new DelegateCommand(onOpenOrgMemberCommand, canOpenOrgMemberCommand);
            
        }
    }
}
