/*
 * Keeps an observable list of TTarget in step with a source sequence. Each source item is mapped
 * once through mapFunc, and the pair is cached in _map. Subclasses decide where targets go through
 * InternalAdd and InternalRemove. The Source setter subscribes to the source's collection changes
 * and to every item's PropertyChanged, and forwards them to those hooks and to
 * OnSourceItemPropertyChanged. Setting Filter or Sort rebuilds the whole list. Bulk work sets
 * _suspend so that per-item notifications are swallowed and one Reset is raised afterwards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace System.Collections.ObjectModel
{
    /// <summary>
    /// Both type parameters are reference types, so null can mark a source item that has no target
    /// yet.
    /// </summary>
    public abstract class BaseCollectionView<TSource,TTarget> : ObservableCollection<TTarget>, IDisposable
        where TSource : class
        where TTarget : class
    {
        private IEnumerable<TSource> _source;
        /// <summary>
        /// Called lazily by MapItem only for items that pass Filter.
        /// </summary>
        private readonly Func<TSource, TTarget> _mapFunc;
        /// <summary>
        /// Applied to source items; null means every item passes.
        /// </summary>
        private Func<TSource, bool> _filterFunc;
        /// <summary>
        /// Compares two targets; a value of zero or more means the first belongs at or after the
        /// second's slot, as findIndex uses it.
        /// </summary>
        private Func<TTarget, TTarget, int> _sortFunc;
        /// <summary>
        /// Every subscribed source item is a key here, with a null value while Filter rejects it. A
        /// source holding the same item twice makes _map.Add throw.
        /// </summary>
        private readonly Dictionary<TSource, TTarget> _map = new Dictionary<TSource, TTarget>();
        /// <summary>
        /// While true, OnCollectionChanged raises nothing, so a batch shows up to listeners as a
        /// single Reset.
        /// </summary>
        private bool _suspend;

        protected BaseCollectionView(Func<TSource, TTarget> mapFunc, Func<TSource, bool> filterFunc, Func<TTarget, TTarget, int> sortFunc)
        {
            _mapFunc = mapFunc;
            _filterFunc = filterFunc;
            _sortFunc = sortFunc;
        }

        #region Properties

        public IEnumerable<TSource> Source {

            get{
                return _source;
            }

            // Only subclasses set this, in their constructors; every item is added through the
            // same path as a later Add notification.
            protected set {
                if (value == null)
                    throw new NullReferenceException("Source");

                _source = value;

                if (_source is INotifyCollectionChanged)
                    (_source as INotifyCollectionChanged).CollectionChanged += onOuterCollectionChanged;

                _suspend = true;

                // MapItem returns null for items Filter rejects; they are still subscribed and
                // cached so that a later property change can bring them in.
                foreach (var i in value)
                    onSourceItemAdded(i, MapItem(i));

                _suspend = false;

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public Func<TSource, bool> Filter
        {
            get { return _filterFunc; }
            set
            {
                _filterFunc = value;
                // Changing the filter rebuilds the list from Source; cached targets are reused.
                applySortAndFilter();
            }
        }

        public Func<TTarget, TTarget, int> Sort
        {
            get { return _sortFunc; }
            set
            {
                _sortFunc = value;
                // Reorders by rebuilding the list; nothing is remapped.
                applySortAndFilter();
            }
        }

        #endregion

        /// <summary>
        /// Används för att uppdatera ett objekts position i collectionen tex. efter sortering.
        /// </summary>
        private void applySortAndFilter()
        {
            // Filter or Sort may be set before Source; then nothing is built yet.
            if (Source == null)
                return;

            _suspend = true;

            InternalClearItems();
            // base.ClearItems is ObservableCollection's, which bypasses this class's ClearItems
            // override, so _map, the cached targets and the item subscriptions are kept for reuse.
            base.ClearItems();

            // Items are inserted one by one through InternalAdd, so a subclass places each with
            // InsertSorted and the result follows Sort.
            foreach (var i in Source)
                if (Filter == null || Filter(i))
                    InternalAdd(i, MapItem(i));
            
            _suspend = false;

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #region EventHandlers

        private void onOuterCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TSource i in e.NewItems)
                        onSourceItemAdded(i, MapItem(i));
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // MapItem returns the cached target, so the same instance that was added is
                    // removed.
                    foreach (TSource i in e.OldItems)
                        onSourceItemRemoved(i, MapItem(i));
                    break;

                case NotifyCollectionChangedAction.Reset:
                    _suspend = true;
                    // Clear goes through the ClearItems override, which unsubscribes, disposes
                    // targets that differ from their sources and empties _map, so every item is
                    // then mapped afresh.
                    InternalClearItems();
                    Clear();

                    foreach (var item in _source)
                        onSourceItemAdded(item, MapItem(item));

                    _suspend = false;

                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    break;

                case NotifyCollectionChangedAction.Replace:
                    foreach (TSource i in e.OldItems)
                        onSourceItemRemoved(i, MapItem(i));
                    foreach (TSource i in e.NewItems)
                        onSourceItemAdded(i, MapItem(i));
                    break;

                // A move in the source leaves this list unchanged, since positions here come from
                // InsertSorted.
                case NotifyCollectionChangedAction.Move:
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        #endregion

        /// <summary>
        /// Överskuggar event då objektet befinner sig i väntamod.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if(!_suspend)
                base.OnCollectionChanged(e);
        }

        private void onSourceItemAdded(TSource item, TTarget mappedItem)
        {
            InternalAdd(item, mappedItem);

            // The subscription is made even for filtered-out items, so their property changes can
            // still reach OnSourceItemPropertyChanged.
            if (item is INotifyPropertyChanged)
                (item as INotifyPropertyChanged).PropertyChanged += onSourceItemPropertyChanged;

            _map.Add(item, mappedItem);
        }

        private void onSourceItemRemoved(TSource item, TTarget mappedItem)
        {
            InternalRemove(item, mappedItem);
            
            _map.Remove(item);            

            if (item is INotifyPropertyChanged)
                (item as INotifyPropertyChanged).PropertyChanged -= onSourceItemPropertyChanged;
        }

        private void onSourceItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only source items are subscribed to this handler, so the sender cast holds; items
            // already removed from _map are ignored below.
            var item = (TSource)sender;

            if (!_map.ContainsKey(item))
                return;

            // If the item had no target and now passes Filter, it is mapped here and stored in
            // _map.
            var mappedItem = MapItem(item);

            OnSourceItemPropertyChanged(item, mappedItem);
        }

        protected TTarget FindTarget(Func<TTarget, bool> predicate)
        {
            // Null targets of filtered-out items are skipped; more than one match makes
            // SingleOrDefault throw.
            return _map.Values.Where(x => x != null).SingleOrDefault(predicate);
        }

        /// <summary>
        /// Ta bort alla events kopplade mot objektet.
        /// </summary>
        public void Dispose()
        {
            if (_source is INotifyCollectionChanged)
                (_source as INotifyCollectionChanged).CollectionChanged -= onOuterCollectionChanged;
            
            // Goes through the ClearItems override, so item subscriptions are removed and mapped
            // targets are disposed as well.
            Clear();
        }

        /// <summary>
        /// Töm collection och ta bort alla events mot objekt i listan.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var item in _map.Keys)
                if (item is INotifyPropertyChanged)
                    (item as INotifyPropertyChanged).PropertyChanged -= onSourceItemPropertyChanged;
            
            foreach (var kv in _map)
            {
                // A target that is its own source, as with an identity map, is not disposed,
                // because it belongs to the source collection.
                if (kv.Key == (object)kv.Value)
                    continue;

                IDisposable valueDisposable = kv.Value as IDisposable;

                if (valueDisposable != null)
                    valueDisposable.Dispose();
            }

            _map.Clear();

            base.ClearItems();
        }

        /// <summary>
        /// Hämta objekt efter konvertering av indata från Source.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected TTarget MapItem(TSource item)
        {
            TTarget mappedItem;
            var containsItem = _map.TryGetValue(item, out mappedItem);

            // A null cached value means the item was rejected earlier. Example: x is added while
            // Filter rejects it, so _map[x] is null; after x changes and passes, mapFunc runs here
            // and the result replaces the null.
            if (mappedItem == null && (Filter == null || Filter(item)))
            {
                mappedItem = _mapFunc.Invoke(item);

                // An item not yet in _map is only mapped here; onSourceItemAdded stores the pair.
                if(containsItem)
                    _map[item] = mappedItem;
            }

            return mappedItem;
        }

        /// <summary>
        /// Insert an item in colletion sorted by Sort function.
        /// </summary>
        /// <param name="collection">The collection to insert in.</param>
        /// <param name="item">The item to insert.</param>
        protected void InsertSorted(IList<TTarget> collection, TTarget item)
        {
            var index = findIndex(collection, item);

            collection.Insert(index, item);
        }

        /// <summary>
        /// Find index to insert item in collection.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private int findIndex(IList<TTarget> collection, TTarget item)
        {
            // Linear scan that returns the first slot whose element compares at or after the new
            // item. Example: with ascending ints [1,3,5], inserting 3 stops at index 1, before the
            // existing 3. With no Sort or a null item, the item goes at the end.
            if(Sort != null && item != null)
                for (var i = 0; i < collection.Count; i++)
                    if (Sort(collection[i], item) >= 0)
                        return i;

            return collection.Count;
        }

        #region Abstract Methods

        /// <summary>
        /// Triggas efter byta egenskap i ett klass-objekt.
        /// </summary>
        /// <param name="item">Original objekt.</param>
        /// <param name="mappedItem">Objekt som representeras.</param>
        protected abstract void OnSourceItemPropertyChanged(TSource item, TTarget mappedItem);

        /// <summary>
        /// Lägga till en objekt i collection.
        /// </summary>
        /// <param name="item">Objekt data.</param>
        /// <param name="mappedItem">Konverterade objekt.</param>
        protected abstract void InternalAdd(TSource item, TTarget mappedItem);

        /// <summary>
        /// Ta bort objekt från collection.
        /// </summary>
        /// <param name="item">Objekt data.</param>
        /// <param name="mappedItem">Konverterade objekt.</param>
        protected abstract void InternalRemove(TSource item, TTarget mappedItem);

        /// <summary>
        /// Rensa interna variabler.
        /// </summary>
        protected abstract void InternalClearItems();

        #endregion
    }
}
