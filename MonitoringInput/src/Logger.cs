using System;
using System.IO;

namespace MonitoringInput
{
    /// <summary>
    /// The program log: dated entries appended to ConfigHelper.LogFileName. It is called from
    /// catch blocks and the unhandled-exception handler, so it never throws.
    /// </summary>
    public class Logger
    {
        private static readonly object __locker = new object();
        private static Logger __instance;

        public static Logger Instance
        {
            get
            {
                lock (__locker)
                    return __instance ??= new Logger();
            }
        }

        /// <summary>
        /// Writes the exception with its stack trace and inner exceptions.
        /// </summary>
        public void Save(Exception ex)
        {
            write(ex?.ToString());
        }

        public void Save(string message)
        {
            write(message);
        }

        public void Save(Exception ex, string message)
        {
            write(message + Environment.NewLine + ex);
        }

        private void write(string text)
        {
            try
            {
                lock (__locker)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ConfigHelper.LogFileName));
                    File.AppendAllText(ConfigHelper.LogFileName, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, text, Environment.NewLine));
                }
            }
            catch
            {
                // Nowhere left to report a failure of the log itself.
            }
        }
    }
}
