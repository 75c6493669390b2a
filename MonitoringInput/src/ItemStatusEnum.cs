/*
 * Serializable item status; None is zero, so unset fields read None.
 */
using System;

namespace MonitoringInput
{
    [Serializable]
    public enum ItemStatusEnum
    {
        None,
        New,
        Changed,
        NotChanged,
        Removed
    }
}
