using System;
using System.Diagnostics;

namespace Monitoring.Utils
{
    public static class ErrMsg
    {
        /// <summary>
        /// Logs an error that is not shown to the user (the caller handles or rethrows it), with the
        /// place where it happened, to the trace listeners of the application.
        /// </summary>
        public static void LogUnShownError(Exception exc, string place)
        {
            Trace.TraceError("{0}: {1}", place, exc);
        }
    }
}
