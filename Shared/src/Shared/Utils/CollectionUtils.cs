using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Shared.Utils
{
    public static class CollectionUtils
    {
        /// <summary>
        /// One lock is shared by every element type, so loads of unrelated collections also run one
        /// at a time.
        /// </summary>
        private static object __locker = new object();

        /// <summary>
        /// Creates the collection if missing, otherwise disposes and clears its items, then fills it with the items from func.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="outerCollection"></param>
        /// <param name="func"></param>
        public static void LoadDictionary<T>(ref ObservableCollection<T> outerCollection, Func<IEnumerable<T>> func)
        {
            lock (__locker)
            {
                if (outerCollection == null)
                    outerCollection = new ObservableCollection<T>();
                else
                {
                    // Only items implementing IDisposable are disposed; the others are just
                    // cleared.
                    foreach (var item in outerCollection)
                    {
                        var disp = item as IDisposable;

                        if (disp != null)
                            disp.Dispose();
                    }
                    
                    outerCollection.Clear();
                }

                // func runs after the old items are gone, so if it throws the collection is left
                // empty. ToList finishes enumerating before any Add.
                var newList = func().ToList();
                foreach (var item in newList)
                    outerCollection.Add(item);
            }
        }
    }
}
