/*
 * Shows the source items themselves, filtered and sorted, by using the identity map. The mapped
 * item is the source item, so removal and clearing skip disposing it.
 */
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public sealed class CollectionView<U> : CollectionMapView<U,U>
        where U : class
    {
                
        public CollectionView(IEnumerable<U> outerCollection) 
            : base(outerCollection, x => x)
        { }

        public CollectionView(IEnumerable<U> outerCollection, Func<U, bool> filter)
            : base(outerCollection, x => x, filter)
        { }

        public CollectionView(IEnumerable<U> outerCollection, Func<U,U,  int> sort)
            : base(outerCollection, x => x, sort)
        { }

        public CollectionView(IEnumerable<U> outerCollection, Func<U, bool> filter, Func<U, U, int> sort)
            : base(outerCollection, x => x, filter, sort)
        { }
    }
}
