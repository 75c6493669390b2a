using System;

namespace MonitoringInput
{
    /// <summary>
    /// EveryStart is zero, so a default schedule means running at each start.
    /// </summary>
    [Serializable]
    public enum ScheduleEnum
    {
        EveryStart,
        EveryFirstDay,
        Interval
    }
}
