using System;

namespace MonitoringInput
{
    /// <summary>
    /// EveryStartProgramm is zero, so a default schedule means running at each start.
    /// </summary>
    [Serializable]
    public enum ScheduleEnum
    {
        EveryStartProgramm, 
        EveryDay,
        Interval
    }
}
