/*
 * Copies one stream into another in chunks of 102400 bytes, optionally transforming each chunk,
 * reporting progress and stopping early on request.
 */
using System;
using System.IO;

namespace Shared.Utils
{
    public static class StreamUtils
    {
        public static void SendStream(Stream inStream, Stream outStream, Action<Int64, Int32> progressIndicator = null, Func<Boolean> stop = null, Func<Byte[], Byte[]> encription = null)
        {
            Int64 totalSize = 0;
            // Returns without doing anything when either stream is missing or unusable; otherwise
            // inStream must be seekable, because it is rewound.
            if (inStream == null || outStream == null || !inStream.CanRead || !outStream.CanWrite)
                return;
            inStream.Position = 0;

            // Disposing the reader and writer also closes inStream and outStream, so neither can
            // be used after the copy.
            using (var br = new BinaryReader(inStream))
            {
                using (var bw = new BinaryWriter(outStream))
                {
                    var maxChunkSize = 102400;
                    var bufferSize = maxChunkSize;
                    var buffer = new Byte[bufferSize];
                    Int32 chunkSize = 0;
                    while ((chunkSize = br.Read(buffer, 0, bufferSize)) > 0)
                    {
                        if (stop != null && stop()) { break; }
                        // The transform gets the whole buffer and its result replaces it, but only
                        // the first chunkSize bytes are written, so it must return at least that
                        // many bytes, in the same positions.
                        if(encription != null) buffer = encription(buffer);
                        bw.Write(buffer, 0, chunkSize);
                        totalSize += chunkSize;
                        // For 250000 bytes the calls are (102400, 102400), (204800, 102400),
                        // (250000, 45200), and finally (250000, 0) after the loop.
                        if(progressIndicator != null)
                            progressIndicator(totalSize, chunkSize);
                        if (stop != null && stop()) { break; }
                    }
                    bw.Flush();
                    if(progressIndicator != null)
                        progressIndicator(totalSize, 0);
                }
            }
        }
    }
}
