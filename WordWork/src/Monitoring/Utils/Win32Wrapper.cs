using System.Runtime.InteropServices;

namespace Monitoring.Utils
{
    public static class Win32Wrapper
    {
        /// <summary>
        /// Handle of the top-level window with the given class and/or title (null matches any); 0 when none.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
    }
}
