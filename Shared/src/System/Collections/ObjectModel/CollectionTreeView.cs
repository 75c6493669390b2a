/*
 * Arranges source items as a forest of nodes. keyFunc gives an item's own key and parentFunc gives
 * its parent's key. Items with a null parent key become roots in this collection; the others go
 * into the ChildNodeCollection of the node whose key equals their parent key. _parentMap lists
 * nodes by the parent key they name, so a child added before its parent is attached when the
 * parent arrives. A property change that alters an item's key or parent re-links its node through
 * InternalRemove and InternalAdd.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

namespace System.Collections.ObjectModel
{
    public class CollectionTreeView<TSource,TTarget> : BaseCollectionView<TSource,TTarget>
        where TSource : class
        where TTarget : TreeViewNode<TSource, TTarget>
    {
        private readonly Func<TSource, object> _keyFunc;
        private readonly Func<TSource, object> _parentKeyFunc;

        /// <summary>
        /// Parent key to the nodes naming it, compared with object Equals. A node stays listed
        /// while its parent is missing, and such a node is shown nowhere until a node with that key
        /// is added.
        /// </summary>
        private readonly Dictionary<object, List<TTarget>> _parentMap = new Dictionary<object, List<TTarget>>();

        public CollectionTreeView(IEnumerable<TSource> outerCollection, Func<TSource, TTarget> mapFunc, Func<TSource, object> keyFunc, Func<TSource, object> parentFunc)
            : base(mapFunc, null, null)
        {
            _keyFunc = keyFunc;
            _parentKeyFunc = parentFunc;
            Source = outerCollection;
        }

        public CollectionTreeView(IEnumerable<TSource> outerCollection, Func<TSource, TTarget> mapFunc, Func<TSource, object> keyFunc, Func<TSource, object> parentFunc, Func<TSource, bool> filter)
            : base(mapFunc, filter, null)
        {
            _keyFunc = keyFunc;
            _parentKeyFunc = parentFunc;
            Source = outerCollection;
        }

        public CollectionTreeView(IEnumerable<TSource> outerCollection, Func<TSource, TTarget> mapFunc, Func<TSource, object> keyFunc, Func<TSource, object> parentFunc, Func<TTarget, TTarget, int> sort)
            : base(mapFunc, null, sort)
        {
            _keyFunc = keyFunc;
            _parentKeyFunc = parentFunc;
            Source = outerCollection;
        }

        public CollectionTreeView(IEnumerable<TSource> outerCollection, Func<TSource, TTarget> mapFunc, Func<TSource, object> keyFunc, Func<TSource, object> parentFunc, Func<TSource, bool> filter, Func<TTarget, TTarget, int> sort)
            : base(mapFunc, filter, sort)
        {
            _keyFunc = keyFunc;
            _parentKeyFunc = parentFunc;
            Source = outerCollection;
        }

        #region Override Methods

        protected override void OnSourceItemPropertyChanged(TSource item, TTarget mappedItem)
        {
            // A null target means Filter rejected the item and it was never mapped, so there is no
            // node to move.
            if (mappedItem == null)
                return;

            var nPk = _keyFunc(item);
            // OldPk and OldFk are recorded by InternalAdd, so they hold the key as of the last
            // placement.
            var oPk = mappedItem.OldPk;

            var newParentKey = _parentKeyFunc(item);
            TTarget prevParent = mappedItem.ParentNode;
            // Linear search over every mapped target for the node whose key equals the new parent
            // key.
            TTarget newParent = newParentKey == null ? null: FindTarget(x => Equals(_keyFunc(x.Data), newParentKey));

            var keyChanged = !Equals(nPk, mappedItem.OldPk);
            var parentChanged = prevParent != newParent;

            // Children listed under the old key are unlinked and that list is dropped; InternalAdd
            // below then links the nodes listed under the new key.
            if (keyChanged)
            {
                _parentMap.Remove(oPk);

                foreach (var ci in mappedItem.ChildNodeCollection)
                    ci.ParentNode = null;

                mappedItem.ChildNodeCollection.Clear();
            }

            // With a Filter set, the node is re-placed on every change, because the filter's
            // result may have changed too.
            if (parentChanged || keyChanged || Filter != null)
            {
                InternalRemove(item, mappedItem);
                InternalAdd(item, mappedItem);
            }
        }

        protected override void InternalAdd(TSource item, TTarget mappedItem)
        {
            if (Filter != null && !Filter(item))
                return;

            var fk = (object)_parentKeyFunc(item);
            // Read from the node's Data, which is the same item; keyFunc must not return null
            // here, since _parentMap.ContainsKey throws on a null key further down.
            var pk = _keyFunc(mappedItem.Data);

            mappedItem.OldPk = pk;
            mappedItem.OldFk = fk;

            //Save slaves in list for later link (reverse)
            if (fk != null)
            {
                if (!_parentMap.ContainsKey(fk))
                    _parentMap.Add(fk, new List<TTarget>());

                _parentMap[fk].Add(mappedItem);
            }
            
            //Master
            TTarget parentMasterMappedItem = fk == null ? null : FindTarget(x => Equals(_keyFunc(x.Data), fk));
            // Without a parent node the target list is this collection; that is used only for
            // roots, as the branches below show.
            ObservableCollection<TTarget> outer = parentMasterMappedItem == null ? this : parentMasterMappedItem.ChildNodeCollection;

            //Refrence parent master rekognition
            mappedItem.ParentNode = parentMasterMappedItem;

            //Collection contains item? dont add else add.
            if (fk != null && parentMasterMappedItem != null)
            { 
                // A node named with a parent key whose parent is not present yet is not inserted
                // anywhere; it waits in _parentMap.
                if (outer.Contains(mappedItem))
                { }
                else
                    InsertSorted(outer, mappedItem);
            }
            else
            { 
                // Null parent key: the node is a root.
                if (fk == null)
                    InsertSorted(outer, mappedItem);
            }


            //Have chidren?
            if (_parentMap.ContainsKey(pk))
            {
                //nr of children for item
                var childrenToMe = _parentMap[pk];

                // Example: B (key 2, parent 1) is added before A (key 1, no parent), so B waits in
                // _parentMap[1]; when A is added as a root, this loop moves B under A.
                foreach (var c in childrenToMe)
                {
                    // Children rejected by Filter stay listed but are not shown.
                    if (Filter != null && !Filter(c.Data))
                        continue;
                    
                    //children already earmarked for this?
                    if(mappedItem.ChildNodeCollection.Contains(c))
                    { }
                    else
                    {
                        InsertSorted(mappedItem.ChildNodeCollection, c);
                        // The back-link is set so that a later InternalRemove of the child removes
                        // it from this node's list.
                        c.ParentNode = mappedItem;
                    }
                }
            }
        }

        protected override void InternalRemove(TSource item, TTarget mappedItem)
        {
            // The current parent key is used here; after a parent change it differs from the one
            // the node was listed under, which the prevParent branch below handles.
            var fk = _parentKeyFunc(item);

            if (fk != null && _parentMap.ContainsKey(fk))
                _parentMap[fk].Remove(mappedItem);

            // The node is found in its parent's children, or among the roots when it has no
            // parent.
            var outer = mappedItem.ParentNode == null ? this : mappedItem.ParentNode.ChildNodeCollection;
            TTarget prevParent = mappedItem.ParentNode;
            
            // Remove from parrent
            outer.Remove(mappedItem);
            
            //Reset connections.
            foreach (var item2 in mappedItem.ChildNodeCollection)
                item2.ParentNode = null;
            
            mappedItem.ParentNode = null;
            mappedItem.ChildNodeCollection.Clear(); 
            
            if (prevParent != null)
            {
                // Get master for slave and remove
                var key = _keyFunc(prevParent.Data);
                // Removes the node from the list of the parent key it was actually placed under.
                _parentMap[key].Remove(mappedItem);
            }
        }

        protected override void InternalClearItems()
        {
            // Empties the child lists of every root, recursively, before the base list is cleared
            // for a rebuild.
            foreach (var i in this)
                i.InternalClearItems();
        }

        /// <summary>
        /// Compact form of nested keys: roots 1 with children 2 and 3 gives "tree: [ 1 [ 2 3 ] ]".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append("tree: [ ");
            foreach (var t in this) 
                toString(sb, t);
            sb.Append("]");

            return sb.ToString();
        }

        private void toString(StringBuilder sb, TTarget t)
        {
            sb.Append(_keyFunc(t.Data) + " ");

            if (t.ChildNodeCollection.Count > 0)
            {
                sb.Append("[ ");
                foreach (var c in t.ChildNodeCollection)
                    toString(sb, c);
                sb.Append("] ");
            }
        }

        public string ToString(Func<TSource, string> funcToString)
        {
            var sb = new StringBuilder();

            toString(this, "├▬", sb, funcToString);

            return sb.ToString();
        }

        /// <summary>
        /// Draws one line per node. A branch marker is ├▬, or └▬ for the last sibling, and deeper
        /// levels carry a │ bar under siblings still open. Example: roots A and B, where A has
        /// child C, give "├▬A", "│ └▬C", "└▬B".
        /// </summary>
        private static void toString(IEnumerable<TTarget> coll, string indent, StringBuilder sb, Func<TSource, string> funcToString)
        {
            var last = coll.LastOrDefault();

            // The markers are turned into bars so that children are indented under this level.
            var nextIndent = indent.Replace("├▬", "│ ").Replace("└▬", "│ ");

            foreach (var i in coll)
            {
                var tmp = i == last ? indent.Replace("├▬", "└▬") : indent;

                sb.AppendLine(tmp + funcToString(i.Data));

                // Under the last sibling the trailing bar becomes spaces, because no further
                // siblings follow below it.
                if (i == last)
                    nextIndent = nextIndent.Substring(0, nextIndent.Length - 2) + "  ";

                toString(i.ChildNodeCollection, nextIndent + "├▬", sb, funcToString);
            }

        }

        protected override void ClearItems()
        {
            // _parentMap is emptied first, then the base unsubscribes items, disposes targets and
            // clears _map.
            _parentMap.Clear();
            base.ClearItems();
        }

        #endregion
    }
}
