/*
 * A flat, filtered and sorted view of a source collection in which each source item appears as its
 * mapped target. Targets are inserted at the slot findIndex gives, and InternalAdd skips any
 * already present, so no target is listed twice. When a source item changes, it is dropped if
 * Filter now rejects it, or moved if it is out of order with a neighbour. Removed targets that are
 * not their own source are disposed.
 */
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public class CollectionMapView<TSource,TTarget> : BaseCollectionView<TSource,TTarget>
        where TSource : class
        where TTarget : class
    {
        public CollectionMapView(IEnumerable<TSource> outerCollection, Func<TSource, TTarget> mapFunc)
            : base(mapFunc, null, null)
        {
            Source = outerCollection;
        }

        public CollectionMapView(IEnumerable<TSource> outerCollection, Func<TSource, TTarget> mapFunc, Func<TSource, bool> filter)
            : base(mapFunc, filter, null)
        {
            Source = outerCollection;
        }

        public CollectionMapView(IEnumerable<TSource> outerCollection, Func<TSource, TTarget> mapFunc, Func<TTarget, TTarget, int> sort)
            : base(mapFunc, null, sort)
        {
            Source = outerCollection;
        }

        public CollectionMapView(IEnumerable<TSource> outerCollection, Func<TSource, TTarget> mapFunc, Func<TSource, bool> filter, Func<TTarget, TTarget, int> sort)
            : base(mapFunc, filter, sort)
        {
            Source = outerCollection;
        }

        #region Override Methods

        protected override void OnSourceItemPropertyChanged(TSource item, TTarget mappedItem)
        {
            if (Filter != null && !Filter(item))
                InternalRemove(item, mappedItem);
            else
            {
                // Only the two neighbours are checked. Example: ascending [1,4,7], where 4 becomes
                // 9: Sort(1,9) is not above zero, but Sort(9,7) is, so 9 is removed and reinserted
                // to give [1,7,9].
                var index = IndexOf(mappedItem);
                var beforeChanged = false;
                var afterChanged = false;

                if (Sort != null && Count > 1)
                {
                    if (index > 0)
                        beforeChanged = Sort(this[index - 1], mappedItem) > 0;

                    if (index < (Count - 1))
                        afterChanged = Sort(mappedItem, this[index + 1]) > 0;
                }

                if (beforeChanged || afterChanged) 
                    Remove(mappedItem);

                // If the item was not removed, Contains makes this a no-op; if it was removed, or
                // it newly passes Filter, it is inserted at its sorted slot.
                InternalAdd(item, mappedItem);
            }
        }

        protected override void InternalAdd(TSource item, TTarget mappedItem)
        {
            if (Filter != null && !Filter(item))
                return;

            // Avoids a second copy when a property change found the item still in order.
            if (Contains(mappedItem))
                return;

            InsertSorted(this, mappedItem);
        }

        protected override void InternalRemove(TSource item, TTarget mappedItem)
        {
            if (!Contains(mappedItem))
                return;

            Remove(mappedItem);

            // Identity views, where the target is the source item itself, must not dispose the
            // caller's object.
            if (item == (object)mappedItem)
                return;

            var mappedDisposable = mappedItem as IDisposable;

            if (mappedDisposable != null)
                mappedDisposable.Dispose();
        }

        /// <summary>
        /// Nothing to reset: all of this view's state is in the base list and its _map.
        /// </summary>
        protected override void InternalClearItems()
        {
        }

        #endregion
    }
}
