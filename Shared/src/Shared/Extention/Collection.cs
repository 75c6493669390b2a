/*
 * Two extension helpers copy a sequence item by item, either into a new ObservableCollection or
 * onto the end of an existing collection; each enumerates the source once, and a null source
 * throws.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Shared.Extention
{
    public static class Collection
    {
        public static ObservableCollection<T> ToCollection<T>(this IEnumerable<T> items)
        {
            var col = new ObservableCollection<T>();
            foreach (var item in items)
                col.Add(item);

            return col;
        }
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
