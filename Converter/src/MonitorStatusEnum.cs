namespace Converter
{
    /// <summary>
    /// State of a subordinate organisation in the inspection of received reports.
    /// </summary>
    public enum MonitorStatusEnum
    {
        Undefined,
        NoReport,
        ReportWithError,
        ReportMissingAnyChildren,
        ReportCompleted,
        FileNotFound
    }
}
