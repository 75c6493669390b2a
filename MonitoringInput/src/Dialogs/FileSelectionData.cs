/*
 * Holds one file name and a flag for whether that file is selected.
 */
using MonitoringInput.Wrappers;
using MonitoringInput.ExternalData;

namespace MonitoringInput.Dialogs {
    public class FileSelectionData {

        public string FileName { get; set; }

        public bool IsSelected { get; set; }

    }
}
