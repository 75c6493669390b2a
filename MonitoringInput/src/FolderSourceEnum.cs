/*
 * Serializable choice between Local and Arc; Local is zero, so defaults read Local.
 */
using System;

namespace MonitoringInput
{
    [Serializable]
    public enum FolderSourceEnum
    {
        Local,
        Arc
    }
}
