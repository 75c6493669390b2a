/*
 * Lazily splits a sequence into consecutive lists of chunkSize items.
 */
using System.Collections.Generic;

namespace Utils
{
    public static class EnumerableExtensions
    {
        /// <summary>
        ///     Breaks a list of items into chunks of a specific size
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> enumerable,int chunkSize)
        {
            var chunk = new List<T>(chunkSize);
            foreach (var item in enumerable)
            {
                chunk.Add(item);
                if (chunk.Count == chunkSize)
                {
                    yield return chunk;
                    chunk = new List<T>(chunkSize);
                }
            }
            // A final partial list is yielded only when it is non-empty: seven items in chunks of
            // three give 3, 3 and 1. A chunkSize of 0 yields nothing.
            if (chunk.Count > 0 && chunk.Count < chunkSize)
                yield return chunk;
        }
    }
}
