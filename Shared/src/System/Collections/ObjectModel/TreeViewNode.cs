/*
 * A tree node holding one source item, its parent node and an observable list of child nodes.
 * OldPk and OldFk hold the item's key and parent key from its last placement, so key and parent
 * changes can be detected. InternalClearItems empties the subtree depth-first. Dispose drops the
 * node's own references and leaves the children undisposed.
 */
using System.Collections.ObjectModel;

namespace System.Collections.ObjectModel
{
    public class TreeViewNode<TSource,TTarget> : IDisposable
        where TSource : class 
        where TTarget : TreeViewNode<TSource,TTarget>
    {
        public TreeViewNode(TSource data)
        {
            Data = data;

            ChildNodeCollection = new ObservableCollection<TTarget>();
        }

        public TTarget ParentNode { get; set; }
        public TSource Data { get; private set; }

        internal object OldPk { get; set; }
        internal object OldFk { get; set; }

        public ObservableCollection<TTarget> ChildNodeCollection { get; private set; }
        
        internal void InternalClearItems()
        {
            foreach (var i in ChildNodeCollection)
                i.InternalClearItems();

            ChildNodeCollection.Clear();
        }

        public void Dispose()
        {
            // Data is only cleared, not disposed, because the item belongs to the source
            // collection.
            Data = null; 
            ParentNode = null;
            ChildNodeCollection.Clear();
        }
    }
}
