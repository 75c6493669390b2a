/*
 * Adds an AddRange and a RemoveRange that add or remove items one at a time with collection
 * notifications switched off, then raise a single Reset. Listeners therefore re-read the whole
 * list once rather than handling one event per item.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Collections.ObjectModel
{
    public class BulkObservableCollection<T> : ObservableCollection<T> 
    {
        private bool _isDeferNotification;

        public void AddRange(IEnumerable<T> collection)
        {
            _isDeferNotification = true;
            
            foreach (var item in collection)
                Add(item);
            
            _isDeferNotification = false;
            // Reset is needed because listeners got no Add events during the loop; it is raised
            // even when the range was empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveRange(IEnumerable<T> collection)
        {
            _isDeferNotification = true;

            foreach (var item in collection)
                Remove(item);

            _isDeferNotification = false;
            // Items not in the list are skipped by Remove, and Reset is raised regardless.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if(!_isDeferNotification)
                base.OnCollectionChanged(e);
        }
    }
}
