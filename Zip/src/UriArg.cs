/*
 * Splits a slash-separated path at its last slash into a folder part and a file name, under a
 * static lock; a path with no slash gives a null UriPart.
 */
using System;

namespace Zip
{
    public class UriArg
    {
        public static object __locker = new object();

        public string UriPart { get; set; }
        public string FileName { get; set; }

        public static UriArg Parse(string data)
        {
            lock (__locker)
            {
                UriArg arg = new UriArg();
                // For "/a/b/c.txt" the index is 4, giving UriPart "/a/b" and FileName "c.txt".
                int index = data.LastIndexOf('/');

                if (index < 0)
                {
                    arg.FileName = data;
                    arg.UriPart = null;
                }
                else
                {
                    arg.UriPart = data.Substring(0, index);
                    arg.FileName = data.Substring(index + 1, data.Length - index - 1);
                }

                return arg;
            }
        }
    }
}
