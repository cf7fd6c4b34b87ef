using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared.Map
{
    /// <summary>
    /// Represents an RStar Tree, with configurable Min/Max children and some
    /// related algorithms. This is an adaptation of the algorithm and
    /// reference implementations described in the R*-tree paper, which
    /// builds on the original R-Tree.
    /// </summary>
    [JsonConverter(typeof(RStarTreeConverter))]
    public class RStarTree<T> : ICollection<T>, IRectBounded where T : IRectBounded
    {
        /// <summary>
        /// Kept by Add, Remove and Clear only; the tree never counts its own leaves, so any other
        /// path that inserts or removes leaf entries leaves this stale.
        /// </summary>
        private int m_count = 0;
        RStarTreeNode m_root;

        /// <summary>
        /// Number items in this Tree.
        /// </summary>
        public int Count
        {
            get { return m_count; }
            internal set
            {
                // Negative values are clamped to zero instead of rejected, so a bad decrement
                // cannot make Count negative.
                if (value < 0) { value = 0; }
                m_count = value;
            }
        }

        internal RStarTreeNode Root
        {
            get { return m_root; }
            set { m_root = value; }
        }

        /// <summary>
        /// for the ICollection interface
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Bounds of everything in the tree.
        /// </summary>
        public MapRect Extents
        {
            // The root always exists, even when empty, so this never dereferences null; an empty
            // tree reports a default MapRect.
            get { return m_root.Extents; }
        }

        /// <summary>
        /// Construct an empty RStarTree. Uses the default configuration.
        /// </summary>
        public RStarTree()
        {
            // The tree starts as a single leaf at level 0; it only gains height through SplitRoot.
            m_root = new RStarTreeNode(null, true, 0);
        }

        /// <summary>
        /// Copy constructor. Essentially makes a new tree with all the
        /// same children as the existing one.
        /// </summary>
        /// <param name="other">The other tree we will copy.</param>
        public RStarTree(RStarTree<T> other)
        {
            // Items are re-added one by one, so the copy gets its own nodes and may end up with a
            // different shape from the source tree.
            m_root = new RStarTreeNode(null, true, 0);

            foreach (T item in other)
            {
                Add(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Locates items that share the same bounds as items in our ICollection.
        /// So if one of the passed in items encloses the item in the ICollection
        /// but is itself bigger, it will say "true" but not necessarily be
        /// able to find the object because the Data.Equals override might
        /// still say it's not the correct object. But, it will say true
        /// if there's a data item that shares the exact same bounds.
        /// </summary>
        /// <param name="item">The item to search.</param>
        /// <returns>True if we think we have a data item that has the exact same bounds.</returns>
        public bool Contains(T item)
        {
            // Find needs the item's Extents to search, so a null item has nothing to look up by.
            if (item == null) { throw new ArgumentNullException("Error: cannot search for a null object - it has no rect."); }

            T foundItem;
            // Matches on Equals among entries whose bounds fully contain the item's bounds, within
            // a small margin, not on reference identity.
            bool found = Find(item, out foundItem);

            return found;
        }

        /// <summary>
        /// Copy items to a passed in array.
        /// </summary>
        /// <param name="array">The target to fill up with the items.</param>
        /// <param name="arrayIndex">Where to start filling the array.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null) { throw new ArgumentNullException("Error: Array is null."); }
            // An index equal to array.Length is rejected even when the tree is empty and nothing
            // would be written.
            if ((arrayIndex < 0) || (arrayIndex >= array.Length)) { throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Error: array index is less than 0 or greater than the max index in the array."); }
            if ((array.Length - arrayIndex) < m_count) { throw new ArgumentException("Error: Array not large enough to contain all tree elements."); }

            int index = arrayIndex;
            foreach (T item in this)
            {
                array[index] = item;
                index++;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// When a list is passed it is cleared and refilled, so callers can reuse one buffer across
        /// queries; the returned value is that same list.
        /// </summary>
        public IEnumerable<T> FindItemsInArea(IRectBounded boundingObject, IList<T> listToFill = null)
        {
            if (listToFill == null)
            {
                listToFill = new List<T>();
            }
            else
            {
                // Clearing here means results never build up across calls that share one list.
                listToFill.Clear();
            }

            m_root.FindDataInArea(boundingObject.Extents, listToFill);
            return listToFill;
        }

        /// <summary>
        /// Add an item to our data ICollection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(T item)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("Error: collection is read only.");
            }

            if (item == null) { throw new ArgumentNullException("Error: cannot add a null object - it has no rect."); }
            // Counted before Insert runs, so if Insert throws, Count is one too high.
            m_count++;
            Insert(new RStarLeafData<T>(item));
        }

        /// <summary>
        /// Clear all data from the tree.
        /// </summary>
        public void Clear()
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("Error: collection is read only.");
            }

            m_root = new RStarTreeNode(null, true, 0);
            m_count = 0;
        }

        /// <summary>
        /// Remove an exact item from the tree.
        /// </summary>
        /// <param name="item">The item to remove. The exact same bounds and equals must match (bounds may have more/less precision).</param>
        /// <returns>True/False whether we removed the object.</returns>
        public bool Remove(T item)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("Error: collection is read only.");
            }

            RStarLeafData<T> leaf;
            // Uses the fully-contained search, so an item whose Extents changed since it was added
            // may no longer be found here.
            if (!FindFullyContainedLeafData(item, out leaf)) { return false; }
            if (Remove(leaf))
            {
                m_count--;
                return true;
            }
            return false;
        }

        public bool Update(T item)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("Error: collection is read only.");
            }

            RStarLeafData<T> leaf;
            if (!FindFullyContainedLeafData(item, out leaf)) { return false; }

            // Only the bounds are recomputed; the entry stays in its current leaf even if its new
            // bounds would fit better elsewhere.
            leaf.Parent.Update(leaf);
            return true;
        }

        internal RStarTreeNode GetRoot()
        {
            return m_root;
        }

        /// <summary>
        /// Find some other data that should be an exact match for the data.
        /// </summary>
        private bool Find(T item, out T foundItem)
        {
            List<T> results = new List<T>();
            m_root.FindFullyContainedDataInArea(item.Extents, results);

            foreach (T leafData in results)
            {
                if (leafData.Equals(item))
                {
                    foundItem = leafData;
                    return true;
                }
            }

            foundItem = default(T);
            return false;
        }

        private bool FindLeafData(T item, out RStarLeafData<T> leafData)
        {
            IEnumerable<RStarLeafData<T>> results;
            // Unlike FindFullyContainedLeafData, this matches any entry whose bounds overlap the
            // item's bounds.
            m_root.FindLeafDataInArea<T>(item.Extents, out results);
            foreach (RStarLeafData<T> obj in results)
            {
                if (obj.Data.Equals(item))
                {
                    leafData = obj;
                    return true;
                }
            }
            leafData = null;
            return false;
        }

        private bool FindFullyContainedLeafData(T item, out RStarLeafData<T> leafData)
        {
            IEnumerable<RStarLeafData<T>> results;
            m_root.FindFullyContainedLeafDataInArea<T>(item.Extents, out results);
            foreach (RStarLeafData<T> obj in results)
            {
                if (obj.Data.Equals(item))
                {
                    leafData = obj;
                    return true;
                }
            }
            leafData = null;
            return false;
        }

        /// <summary>
        /// Remove a leaf entry
        ///
        /// Adapted from RTree:CondenseTree
        /// </summary>
        private bool Remove(RStarLeafData<T> item)
        {
            // ResolveUnderflow may detach the parent node and reinsert its children, so the tree
            // shape can change after a single removal.
            return item.Parent.Remove(ResolveUnderflow, item);
        }

        internal void Insert(IRStarTreeData node, int desiredLevel = -1, HashSet<int> levelsAlreadyPartlyResolved = null)
        {
            // desiredLevel -1 means "insert as leaf data": the target is the node whose Level
            // equals desiredLevel + 1, which is 0, the leaf level.
            m_root.Insert(node, desiredLevel, levelsAlreadyPartlyResolved, ResolveOverflow);
        }

        /// <summary>
        /// Handle underflow situations by shifting child data up to the parent or erasing
        /// the entire node and moving through indirection to erasing all references to that node.
        /// </summary>
        private void ResolveUnderflow(RStarTreeNode node, HashSet<int> levelsAlreadyPartlyResolved)
        {
            if (levelsAlreadyPartlyResolved == null)
            {
                levelsAlreadyPartlyResolved = new HashSet<int>();
            }

            // The root may hold fewer than MIN_CHILDREN; it only collapses once an interior root
            // is down to one child.
            if (node == m_root)
            {
                if (m_root.IsLeaf) { return; }
                if (m_root.NumEntries != 1) { throw new InvalidOperationException("Error: underflow on the root when it isn't at exactly one child?!"); }
                // The single child becomes the new root, which lowers the tree height by one.
                m_root = node.GetChildNode(0);
                // With a null parent the Parent setter leaves Level unchanged, so the new root
                // keeps its old level.
                m_root.Parent = null;
            }
            else
            {
                // The node is detached first; this can cascade underflow further up before its
                // orphaned children are reinserted.
                node.Parent.Remove(ResolveUnderflow, node, levelsAlreadyPartlyResolved);

                // We are basically deleting the node that had underflow and re-adding it's children
                // to the tree in a different position. This allows us to keep the max node occupancy.
                // However, we need to keep the children at the same depth as before.
                foreach (IRStarTreeData childData in node.Children)
                {
                    // Level - 1 targets the node's own level, because the insert goes into a node
                    // one level above desiredLevel, so the children keep their depth.
                    Insert(childData, node.Level - 1, levelsAlreadyPartlyResolved);
                }
            }
        }

        /// <summary>
        /// Deal with a node exceeding MAX_CHILDREN, which violates our constraints.
        ///
        /// Called after attempting a standard node insertion, and it's final child count becomes larger than
        /// MAX_CHILDREN, signifying an overflow.
        /// </summary>
        /// <param name="levelsAlreadyPartlyResolved">
        /// Just a local variable that is passed into the insert calls
        /// and tracks whether we've already performed a reinsert operation at the specified level.
        /// </param>
        private void ResolveOverflow(RStarTreeNode node, HashSet<int> levelsAlreadyPartlyResolved)
        {
            // Forced reinsertion happens at most once per level in each top-level insert; this set
            // records which levels have had it.
            if (levelsAlreadyPartlyResolved == null)
            {
                levelsAlreadyPartlyResolved = new HashSet<int>();
            }

            if (node == m_root)
            {
                // Always cause a split if we overflowed the root.
                SplitRoot(levelsAlreadyPartlyResolved);
            }
            else if (levelsAlreadyPartlyResolved.Contains(node.Level))
            {
                // If we've already reinserted elements from this level once during this insert operation,
                // we need to just split the node into 2 pieces.
                RStarTreeNode newNode = node.Split();
                // The sibling goes into the parent at the split node's level, which may overflow
                // the parent in turn and recurse up the tree.
                node.Parent.Insert(newNode, node.Level, levelsAlreadyPartlyResolved, ResolveOverflow);
            }
            else
            {
                // Recorded before reinserting, so if this level overflows again during the
                // reinserts, it splits instead of reinserting forever.
                levelsAlreadyPartlyResolved.Add(node.Level );
                node.ReinsertChildren(Insert, levelsAlreadyPartlyResolved);
            }
        }

        private void SplitRoot(HashSet<int> levelsAlreadyPartlyResolved)
        {
            // The new root is interior and one level above the old root; this is the only place
            // where the tree grows taller.
            RStarTreeNode newRoot = new RStarTreeNode(null, false, m_root.Level + 1);
            RStarTreeNode splitNode = m_root.Split();
            // Inserting at m_root.Level makes newRoot, whose Level is that plus one, add both
            // halves directly, with no subtree choice.
            newRoot.Insert(m_root, m_root.Level, levelsAlreadyPartlyResolved, ResolveOverflow);
            newRoot.Insert(splitNode, m_root.Level, levelsAlreadyPartlyResolved, ResolveOverflow);

            m_root = newRoot;
        }

        /// <summary>
        /// Walks the leaves from left to right in depth-first order. Changing the tree while this
        /// runs gives undefined results.
        /// </summary>
        public class Enumerator : IEnumerator<T>
        {
            private RStarTree<T> m_tree;
            private RStarTreeNode m_currentNode;
            private int m_currentIndex = -1; // Start before the first item.

            public Enumerator(RStarTree<T> tree)
            {
                m_tree = tree;
            }

            public T Current
            {
                get
                {
                    // Reading this before a successful MoveNext throws, because the node is still
                    // null.
                    return m_currentNode.GetLeafData<T>(m_currentIndex);
                }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public void Dispose()
            {
                m_tree = null;
                m_currentNode = null;
            }

            public bool MoveNext()
            {
                if (m_currentNode == null)
                {
                    m_currentNode = FindFirstLeaf(m_tree);
                }

                m_currentIndex++;

                // An empty leaf root gives index 0 == NumEntries with no next leaf, so an empty
                // tree yields nothing.
                if (m_currentIndex == m_currentNode.NumEntries)
                {
                    RStarTreeNode nextLeaf = FindNextLeaf(m_currentNode);
                    // The index is moved back so repeated MoveNext calls after the end keep
                    // returning false.
                    if (nextLeaf == null) { m_currentIndex--; return false; }

                    m_currentNode = nextLeaf;
                    m_currentIndex = 0;

                    // Assumes the next leaf is not empty; an empty non-root leaf would return an
                    // invalid position.
                    return true;
                }
                else
                {
                    return true;
                }
            }

            public void Reset()
            {
                m_currentNode = null;
                m_currentIndex = -1;
            }

            private RStarTreeNode FindNextLeaf(RStarTreeNode currentNode)
            {
                bool found = false;
                while (!found )
                {
                    RStarTreeNode parent = currentNode.Parent;
                    if (parent == null) { return null; }

                    for (int i = 0; i < parent.NumEntries; i++ )
                    {
                        RStarTreeNode child = parent.GetChildNode(i);
                        if (child == currentNode)
                        {
                            // If this was the parent's last child, the search climbs a level and
                            // looks for the parent's next sibling instead.
                            if (parent.NumEntries <= (i+1))
                            {
                                currentNode = currentNode.Parent;
                            }
                            else
                            {
                                currentNode = parent.GetChildNode(i+1);
                                found = true;
                                break;
                            }
                        }
                    }
                }
                return FindFirstLeaf(currentNode);
            }

            /// <summary>
            /// Starts at the tree's current root, since splits and underflow can replace it between
            /// enumerations.
            /// </summary>
            private RStarTreeNode FindFirstLeaf( RStarTree<T> tree )
            {
                if (tree == null) { throw new ArgumentNullException("Tree is null?!"); }
                RStarTreeNode root = tree.GetRoot();
                if (root == null) { throw new ArgumentNullException("Tree has null root?!"); }

                return FindFirstLeaf(root);
            }

            private RStarTreeNode FindFirstLeaf(RStarTreeNode node)
            {
                while (node != null)
                {
                    if (node.IsLeaf) { break; }

                    // Interior nodes must always have children; an empty one here means the tree
                    // structure is broken.
                    if (node.NumEntries == 0) { throw new InvalidOperationException("Error: Tree node has 0 children?!"); }
                    node = node.GetChildNode(0);
                }
                return node;
            }
        }
    }
}
