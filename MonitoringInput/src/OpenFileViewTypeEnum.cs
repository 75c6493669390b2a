/*
 * Serializable choice of Template or Report view; Template is the zero default.
 */
using System;

namespace MonitoringInput
{
    [Serializable]
    public enum OpenFileViewTypeEnum
    {
        Template, 
        Report
    }
}
