using System;

namespace MonitoringInput
{
    /// <summary>
    /// Settings is zero, so an unset start action defaults to Settings.
    /// </summary>
    [Serializable]
    public enum StartAppActionEnum
    {
        Settings,
        Normal
    }
}
