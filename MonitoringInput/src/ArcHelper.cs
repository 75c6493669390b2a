using System;
using System.IO;

namespace MonitoringInput
{
    /// <summary>
    /// Архив: удаленные отчеты и шаблоны переносятся в ConfigHelper.ArcFolderRoot,
    /// где их находит поиск по архиву.
    /// </summary>
    public static class ArcHelper
    {
        private static object __locker = new object();

        /// <summary>
        /// Moves the file into the archive root and returns its new full name. The extension is
        /// kept, so searches by extension still find it; a name already taken in the archive gets
        /// a " (n)" suffix, so an archived file is never overwritten.
        /// </summary>
        public static string MoveFileToArcFolder(string fullFileName)
        {
            lock (__locker)
            {
                string folder = ConfigHelper.ArcFolderRoot;
                Directory.CreateDirectory(folder);

                string name = Path.GetFileNameWithoutExtension(fullFileName);
                string ext = Path.GetExtension(fullFileName);
                string arcFileName = Path.Combine(folder, name + ext);
                for (int i = 1; File.Exists(arcFileName); i++)
                    arcFileName = Path.Combine(folder, String.Format("{0} ({1}){2}", name, i, ext));

                File.Move(fullFileName, arcFileName);
                return arcFileName;
            }
        }
    }
}
