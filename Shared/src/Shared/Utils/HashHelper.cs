/*
 * Computes an MD5 digest of a stream or file and returns it as uppercase hex, 32 characters for
 * the 16-byte hash. The stream is hashed from the start, and its position is put back afterwards.
 * Both methods take the same lock, which is reentrant, so GetFileHash can call ComputeHash while
 * holding it.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Utils
{
    public static class HashHelper
    {
        private static object __locker = new object();

        public static string ComputeHash(Stream stream)
        {
            lock (__locker)
            {
                try
                {
                    // The caller's position is saved because the stream is rewound to 0 to hash
                    // all of it, and it is restored after hashing.
                    var pos = stream.Position;
                    stream.Position = 0;

                    using (var md5 = MD5.Create())
                    {
                        var res = md5.ComputeHash(stream);

                        var sb = new StringBuilder();
                        foreach (var b in res)
                            sb.Append(b.ToString("X2"));

                        stream.Position = pos;

                        return sb.ToString();
                    }
                }
                catch
                { }

                return string.Empty;
            }
        }

        public static string GetFileHash(string fileName)
        {
            lock (__locker)
            {
                // FileShare.ReadWrite lets the file be opened while other handles write to it;
                // errors from File.Open are outside ComputeHash's catch and reach the caller.
                using (var file = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return ComputeHash(file);
            }
        }
    }
}
