/*
 * Drives a member picker. It copies the given members into its own collection, shows them sorted
 * by Name through the default collection view, and filters them by case-insensitive substring
 * whenever the search text changes. OK is enabled only while a member is selected and sets Result
 * to OK before closing. Any other way of closing leaves Result at Cancel. The owner's controls
 * must already exist, because the constructor focuses tbTemplate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Shared.Base;
using Shared.Command;
using System.Windows.Data;
using MonitoringInput.Distribute;

namespace MonitoringInput.Incoming
{
    public class SelectMemberViewModel: BasePropertyChanged
    {
        SelectMemberWindow _owner;
        public SelectMemberViewModel(SelectMemberWindow owner, IEnumerable<Member> members)
        {
            Result = MessageBoxResult.Cancel;
            _owner = owner;
            Members = new ObservableCollection<Member>();
            foreach (var member in members)
                Members.Add(member.Clone(false));
            MembersView = CollectionViewSource.GetDefaultView(Members) as ListCollectionView;
            MembersView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
            CancelCommand = new DelegateCommand(onCancelCommand);
            _owner.tbTemplate.Focus();
        }

        ObservableCollection<Member> _members;
        public ObservableCollection<Member> Members
        {
            get { return _members; }
            set { _members = value; RaisePropertyChanged("Members"); }
        }

        Member _selectedMember;
        public Member SelectedMember
        {
            get { return _selectedMember; }
            set 
            { 
                _selectedMember = value;
                RaisePropertyChanged("SelectedMember");
                // OK's enabled state depends on SelectedMember, so the command is re-queried on
                // each change.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        ListCollectionView _membersView;
        public ListCollectionView MembersView
        {
            get { return _membersView; }
            set { _membersView = value; RaisePropertyChanged("MembersView"); }
        }
        string _tempalte;
        public string Tempalte
        {
            get { return _tempalte; }
            set 
            {
                _tempalte = value;
                RaisePropertyChanged("Tempalte");
                // The pattern is lowered once here so contains can compare each name against it;
                // empty text becomes "", which matches every name. Typing "ABC" gives "abc", which
                // matches a name such as "XabcY".
                if (string.IsNullOrEmpty(Tempalte))
                    _tempalteLower = "";
                else
                    _tempalteLower = Tempalte.ToLower();
                findMembers(); 
            }
        }
        string _tempalteLower = "";

        void findMembers()
        {
            // Clearing and then setting Filter makes the view run contains again with the new
            // pattern.
            MembersView.Filter = null;
            MembersView.Filter = contains;
        }
        bool contains(object data)
        {

            var member = data as Member;
            return member.Name.ToLower().Contains(_tempalteLower);
        }

        public MessageBoxResult Result { get; set; }
        public DelegateCommand OkCommand { get; set; }
        void onOkCommand(object data)
        {
            Result = MessageBoxResult.OK;
            _owner.Close();
        }
        bool canOkCommand(object data)
        {
            return SelectedMember != null;
        }

        public DelegateCommand CancelCommand { get; set; }
        void onCancelCommand(object data)
        {
            _owner.Close();
        }
    }
}
