/*
 * Result of the file-open dialog: wrappers, one chosen wrapper, a selected user and a current-user
 * flag.
 */
using System.Collections.Generic;
using MonitoringInput.Wrappers;

using MonitoringInput.ExternalData;

namespace MonitoringInput.Dialogs {
    public class OpenFileData {

        public List<CommonWrapper> Wrappers { get; set;}

        public CommonWrapper Wrapper { get; set; }

        public bool IsCurrentUserSelected { get; set; }

        public BaseUser SelectedUser { get; set; }

    }
}
