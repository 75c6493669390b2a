using System.IO;

namespace Monitoring.Utils
{
    public static class TTempStore
    {
        /// <summary>
        /// Folder for temporary copies of files (Word templates among them): a sub-folder of the
        /// user's temp folder, created on first use.
        /// </summary>
        public static readonly string s_RootPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Monitoring")).FullName;
    }
}
