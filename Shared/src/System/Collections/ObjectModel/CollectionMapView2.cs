/*
 * Mirrors a non-generic source into an observable list of mapped targets, keeping only elements of
 * type TSource. It has no filter and no sort: Add notifications append, Remove deletes the mapped
 * target, and Reset rebuilds in source order. A rebuild reuses the target previously mapped for
 * each item that is still present. Replace throws, and Move has no handler, so it changes nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace System.Collections.ObjectModel
{
    public class CollectionMapView2<TSource,TTarget> : ObservableCollection<TTarget>, IDisposable
        where TSource : class
        where TTarget : class
    {
        /// <summary>
        /// _map is already created by its field initializer when reset runs, so the first reset
        /// finds an empty previous map.
        /// </summary>
        public CollectionMapView2(IEnumerable outerCollection ,Func<TSource, TTarget> mapFunc)
        {
            _mapFunc = mapFunc;
            Source = outerCollection;

            if (Source is INotifyCollectionChanged)
                (Source as INotifyCollectionChanged).CollectionChanged += onSourceCollectionChanged;

            reset();
        }

        public IEnumerable Source { get; private set; }

        #region Disposable

        /// <summary>
        /// Targets are not disposed. After this _map is null, so a later add, remove or reset
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (Source is INotifyCollectionChanged)
                (Source as INotifyCollectionChanged).CollectionChanged -= onSourceCollectionChanged;

            _map.Clear();
            _map = null;
        }   

        #endregion

        #region Overide Methods

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_canNotify)
                base.OnCollectionChanged(e);
        }

        #endregion

        #region EventHandlers

        private void onSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The target is appended at the end whatever the source index was; OfType
                    // drops nulls and elements of other types.
                    foreach (TSource i in e.NewItems.OfType<TSource>())
                        add(i);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Items that were never mapped are ignored by remove.
                    foreach (TSource i in e.OldItems.OfType<TSource>())
                        remove(i);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    throw new NotImplementedException();

                case NotifyCollectionChangedAction.Reset:
                    reset();
                    break;
            }
        }

        #endregion

        private void reset()
        {
            _canNotify = false;

            if (Count > 0) 
                Clear();

            // The old map is kept so that items still in the source keep their existing targets.
            // Example: the map holds A and B, and the source now holds B and C; B's target is
            // reused, C is mapped fresh, and A's target is dropped without being disposed.
            var prevDic = _map;
            _map = new Dictionary<TSource, TTarget>();

            foreach (TSource item in Source.OfType<TSource>())
            {
                TTarget prevTarget;
                if (prevDic.TryGetValue(item, out prevTarget))
                    add(item, prevTarget);
                else
                    add(item);
            }

            prevDic.Clear();

            // Notifications are re-enabled before the single Reset, because OnCollectionChanged
            // would swallow it otherwise.
            _canNotify = true;

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void add(TSource source, TTarget target = null)
        {
            // A null target means the caller has none, so a new one is mapped.
            if (target == null) target = _mapFunc.Invoke(source);

            // A duplicate source item makes this throw before base.Add, so the list and the map
            // stay in step.
            _map.Add(source, target);
            base.Add(target);
        }
        
        private void remove(TSource source)
        {
            TTarget target;
            if (!_map.TryGetValue(source, out target)) return;

            _map.Remove(source);
            // Removes the first element equal to the target.
            base.Remove(target);
        }

        private readonly Func<TSource, TTarget> _mapFunc;
        private bool _canNotify = true;
        private Dictionary<TSource, TTarget> _map = new Dictionary<TSource, TTarget>();
    }
}
