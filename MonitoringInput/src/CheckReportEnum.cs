using System;

namespace MonitoringInput
{
    /// <summary>
    /// Serializable with implicit values from zero, so reordering or inserting members changes
    /// stored and transferred results.
    /// </summary>
    [Serializable]
    public enum CheckReportEnum
    {
        /// <summary>
        /// Zero, so a freshly created or default field reads as NoStatus.
        /// </summary>
        NoStatus,
        InvalidCheckSum,
        NoCheckSum,
        OK,
        Error,
        InProcess,
        WrongReportTemplateVersion,
        ReportNotUploadDate,
        DiffFGO,
        InvalidSubtree,
        Unchcked
    }
    
}
