using System;

namespace MonitoringInput
{
    /// <summary>
    /// Setup is zero, so an unset start action defaults to Setup.
    /// </summary>
    [Serializable]
    public enum StartAppActionEnum
    {
        Setup,
        Normal
    }
}
