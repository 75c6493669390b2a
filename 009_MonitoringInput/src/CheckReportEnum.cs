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
        /// Zero, so a freshly created or default field reads as None.
        /// </summary>
        None,
        InvalidCheckSum,
        NoCheckSum,
        Valid,
        Invalid,
        Calculating,
        WrongTemplateVersion,
        NotUploaded,
        IsFGODifferent,
        InvalidSubtree,
        Unknown
    }
    
}
