/*
 * Supplies a read-only list of organisations to a dialog. The given members are copied once into
 * an observable collection for binding, and CloseCommand closes the owning window.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MonitoringInput.DataClasses;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.Incoming
{
    /// <summary>
    /// The organisations missing from a received consolidated report (those that sent it no
    /// report).
    /// </summary>
    public class MemberListViewModel : BasePropertyChanged
    {
        private MemberListWindow _owner;

        public ObservableCollection<MemberArg> Members { get; private set; }

        public DelegateCommand CloseCommand { get; set; }
        private void onCloseCommand(object data)
        {
            _owner.Close();
        }

        public MemberListViewModel(MemberListWindow owner, IEnumerable<MemberArg> members)
        {
            _owner = owner;
            // The sequence is enumerated once here, so later changes to it are not shown.
            Members = new ObservableCollection<MemberArg>(members);
            CloseCommand = new DelegateCommand(onCloseCommand);
        }
    }
}
