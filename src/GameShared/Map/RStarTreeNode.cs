using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine;

namespace GameShared.Map
{
    /// <summary>
    /// An interior node in the tree. As RStarTrees are meant to be dynamically
    /// constructed, these are all class-based, not structs.
    /// </summary>
    [JsonConverter(typeof(RStarTreeNodeConverter))]
    internal class RStarTreeNode : IRStarTreeData
    {
        private int m_level;

        internal static readonly int MIN_CHILDREN;
        internal static readonly int MAX_CHILDREN;
        /// <summary>
        /// In forced reinsertion, the 30% of children farthest from the node center are removed;
        /// with 13 entries, (int)(13*0.3)=3 are reinserted.
        /// </summary>
        private static readonly float REINSERT_REMOVAL_PERCENT = 0.3f;

        internal delegate void InsertionDelegate(IRStarTreeData data, int desiredLevel, HashSet<int> levelsAlreadyPartlyResolved);
        internal delegate void OverflowResolutionDelegate(RStarTreeNode node, HashSet<int> levelsAlreadyPartlyResolved);
        internal delegate void UnderflowResolutionDelegate(RStarTreeNode node, HashSet<int> levelsAlreadyPartlyResolved);
        private delegate T DataExtractionDelegate<T>( IRStarTreeData data ) where T : IRectBounded;

        /// <summary>
        /// Works around floating point errors when calculating the bounds. When searching
        /// for objects that are fully contained in a bounding box, this error margin has
        /// to exist otherwise the error with fetching the rects adds just enough of an error
        /// that we don't think it's fully contained which is obviously wrong when we are
        /// comparing rects created from the same source data.
        /// </summary>
        private static readonly float MAX_RECT_CONTAINS_MARGIN = 0.0001f;

        private IList<IRStarTreeData> m_children;
        private RStarTreeNode m_parent;

        /// <summary>
        /// Indicates whether this node is a leaf or an interior node.
        /// </summary>
        public bool IsLeaf { get; private set; }

        /// <summary>
        /// Height of this node in the tree, with 0 being the leaf.
        /// </summary>
        public int Level
        {
            get { return m_level;  }
            internal set
            {
                m_level = value;

                if (m_level < 0) { throw new InvalidOperationException("Error: real node with level < 0."); }
                if (IsLeaf && (m_level != 0)) { throw new InvalidOperationException("Error: node is a leaf, but has non-zero level."); }
            }
        }

        /// <summary>
        /// The bounds for this node - calculated on the fly based on our contained nodes.
        /// </summary>
        public MapRect Extents
        {
            // Cached, not computed on each call: every change to the children must refresh it
            // through Add, RecalculateRect or ExpandToInclude.
            get { return m_rect; }
            internal set
            {
                // Only an empty node may have its bounds set directly; otherwise they would
                // disagree with the children.
                if (NumEntries > 0) { throw new InvalidOperationException("Error: This should only be set during deserialize!"); }
                m_rect = value;
            }
        }

        /// <summary>
        /// Enumerate over child nodes.
        /// </summary>
        public IList<IRStarTreeData> Children
        {
            get { return m_children; }
        }

        /// <summary>
        /// The number of child nodes or data entries in this node.
        /// </summary>
        public int NumEntries
        {
            get { return m_children.Count; }
        }

        /// <summary>
        /// Parent of this node
        /// </summary>
        public RStarTreeNode Parent
        {
            get { return m_parent; }
            set
            {
                m_parent = value;
                if (m_parent != null)
                {
                    // Children always sit exactly one level below their parent; the Level setter
                    // rejects a leaf that ends up above 0.
                    Level = m_parent.Level - 1;
                }
            }
        }

        static RStarTreeNode()
        {
            // Runs once per process for all trees, so the config service must be available before
            // the first node is built.
            RStarTreeConfig config = ServiceProvider.Current.GetRequiredService<RStarTreeConfig>();
            MIN_CHILDREN = config.MinChildren;
            MAX_CHILDREN = config.MaxChildren;
        }

        private MapRect m_rect = new MapRect();

        /// <summary>
        /// Regular constructor that overrides the default.
        /// </summary>
        /// <param name="parent">Our parent node</param>
        /// <param name="isLeaf">Is this node a leaf node</param>
        /// <param name="level">Our height in the tree (leaf is 0)</param>
        public RStarTreeNode(RStarTreeNode parent, bool isLeaf, int level = 0)
        {
            // Parent is set before IsLeaf, so the leaf check in the Level setter only applies on
            // the Level assignment after it.
            Parent = parent;
            IsLeaf = isLeaf;
            Level = level;

            m_children = new List<IRStarTreeData>(MAX_CHILDREN);
        }

        protected void Add(IRStarTreeData node)
        {
            AddWithoutResize(node);
            if (m_children.Count == 1)
            {
                // The first child replaces the default rect, so the empty default does not stretch
                // the bounds to include the origin.
                m_rect = node.Extents;
            }
            else
            {
                ExpandToInclude(node);
            }
        }

        private void AddWithoutResize(IRStarTreeData node)
        {
            node.Parent = this;
            m_children.Add(node);
        }

        internal bool Remove(UnderflowResolutionDelegate underflowResolver, IRStarTreeData node, HashSet<int> levelsAlreadyPartlyResolved = null)
        {
            bool removed = Remove(node);
            if (!removed) { return false; }

            // Refreshes the ancestors' rects before the underflow check, so any reinsert sees
            // up-to-date bounds.
            RecalculateParentRects();

            // A root underflows only when at most one entry is left; any other node underflows
            // below MIN_CHILDREN.
            if ((Parent == null) && (NumEntries <= 1)) { underflowResolver(this, levelsAlreadyPartlyResolved); }
            else if ((Parent != null) && (NumEntries < MIN_CHILDREN)) { underflowResolver(this, levelsAlreadyPartlyResolved); }
            
            return true;
        }

        private void RecalculateParentRects()
        {
            for (RStarTreeNode node=m_parent; node!=null; node = node.Parent )
            {
                node.RecalculateRect();
            }
        }

        /// <summary>
        /// Given a child node, recalculate our bounds (assume it's been changed),
        /// and then update our parents with the same knowledge.
        /// </summary>
        internal void Update(IRStarTreeData child)
        {
            RecalculateRect();
            RecalculateParentRects();
        }

        protected bool Remove(IRStarTreeData node)
        {
            bool removed = RemoveWithoutResize(node);
            RecalculateRect();

            return removed;
        }

        protected bool RemoveWithoutResize(IRStarTreeData node)
        {
            return m_children.Remove(node);
        }

        protected void RemoveAt(int index)
        {
            RemoveAtWithoutResize(index);
            RecalculateRect();
        }

        private void RemoveAtWithoutResize(int index)
        {
            m_children.RemoveAt(index);
        }

        private void RecalculateRect()
        {
            m_rect = RStarTreeUtils.GetBounds(m_children);
        }

        private void ExpandToInclude(IRStarTreeData node)
        {
            m_rect.ExpandToInclude(node.Extents);
        }

        /// <summary>
        /// Overflow resolver. Re-inserts child nodes that we had before
        /// </summary>
        internal void ReinsertChildren(InsertionDelegate insertFunc, HashSet<int> levelsAlreadyPartlyResolved)
        {
            // Sorted on a copy, so removing entries from m_children does not disturb the order
            // used for reinsertion.
            List<IRStarTreeData> sortedChildren = new List<IRStarTreeData>(m_children);
            sortedChildren.Sort( new RectBoundedDistanceComparer<IRStarTreeData>( Extents.Center ) );

            int removeUpTo = (int)(NumEntries * REINSERT_REMOVAL_PERCENT);
            int beginAt = NumEntries - removeUpTo;

            // Goes from the end of the sorted copy, which holds the children farthest from the
            // center.
            for (int i=NumEntries-1; i>=beginAt; i-- )
            {
                bool removed = RemoveWithoutResize( sortedChildren[i] );
                if (!removed) { throw new InvalidOperationException("Error: failed to remove child?"); }
            }
            // The bounds are shrunk before reinserting, so the removed entries are placed by the
            // tighter rects.
            RecalculateRect();
            RecalculateParentRects();

            for (int i=beginAt; i < sortedChildren.Count; i++ )
            {
                // Level - 1 keeps each reinserted entry at its old depth, the same rule as the
                // underflow reinsert.
                insertFunc(sortedChildren[i], Level - 1, levelsAlreadyPartlyResolved);
            }
        }

        internal void Insert(IRStarTreeData node, int desiredLevel, HashSet<int> levelsAlreadyPartlyResolved, OverflowResolutionDelegate overflowFunc)
        {
            // A leaf always accepts, even if a deeper level was asked for; otherwise desiredLevel
            // + 1 is the node that directly holds entries of that level.
            if (IsLeaf || (Level == (desiredLevel + 1)))
            {
                Add(node);

                // Handle overflow resolution here
                if (NumEntries > MAX_CHILDREN)
                {
                    overflowFunc(this, levelsAlreadyPartlyResolved);
                }
            }
            else
            {
                RStarTreeNode subtree = ChooseSubtree(node);
                subtree.Insert(node, desiredLevel, levelsAlreadyPartlyResolved, overflowFunc);

                // Shows the child's growth in this node; an overflow split further down may have
                // changed the children meanwhile.
                RecalculateRect();
            }
        }

        /// <summary>
        /// Given some node to be inserted into this node child structure, we need to
        /// choose the best child node to insert into it. This basically tries to pick
        /// which child has the LEAST overlap amount, but if there's ties it then tries
        /// to pick the child with the least additional area increase required.
        ///
        /// From the paper linked to in this class:
        /// 1) if child pointers point to leaves, choose the node which will have least overlap with it's siblings after including this item
        /// 2) If pointer is non-leaf, choose the node that will have least enlargement of it's area
        ///
        /// Again, recall tree nodes must have at least MIN_CHILDREN slots filled - so to some extent
        /// we're building tight bounding boxes, but tight being somewhat configurable.
        /// </summary>
        /// <param name="node">The node we will add to the tree.</param>
        /// <returns>The child node that we think this node will be inserted into.</returns>
        protected RStarTreeNode ChooseSubtree( IRStarTreeData node )
        {
            // This should never happen as long as we have at least 1 child.
            if (NumEntries == 0) { throw new InvalidOperationException( "Error: No further sub-nodes, but we haven't reached the desired tree level?!" ); }

            // Checks only the first child, since all children of one node are on the same level.
            if (m_children[0].IsLeaf)
            {
                return ChooseLeafChild( node );
            }
            else
            {
                return ChooseInternalChild( node );
            }
        }

        private RStarTreeNode ChooseLeafChild(IRStarTreeData node)
        {
            int bestChild = 0;
            float bestOverlapChange = float.MaxValue;
            float bestAreaDifference = float.MaxValue;

            for (int i = 0, count = NumEntries; i < count; i++ )
            {
                IRStarTreeData child = m_children[i];
                
                MapRect currentBounds = child.Extents;
                // MapRect is copied by assignment here, so expanding boundsIfAdded must not change
                // the child's own rect.
                MapRect boundsIfAdded = currentBounds;
                boundsIfAdded.ExpandToInclude(node.Extents);

                float overlapChange = ComputeOverlapChange(boundsIfAdded, child.Extents, i);

                if (overlapChange < bestOverlapChange)
                {
                    bestChild = i;
                    bestOverlapChange = overlapChange;

                    // The area difference is reset along with a new best overlap, so ties are
                    // broken against the current leader only.
                    bestAreaDifference = MapRectExtensions.ComputeAreaDifference(boundsIfAdded, child.Extents);
                }
                else if (overlapChange == bestOverlapChange)
                {
                    float areaDifference = MapRectExtensions.ComputeAreaDifference(boundsIfAdded, child.Extents);
                    if (areaDifference < bestAreaDifference)
                    {
                        bestChild = i;
                        bestAreaDifference = areaDifference;
                    }
                }
            }

            return GetChildNode(bestChild);
        }

        /// <summary>
        /// Given a case where we are adding a node inside of a leaf node (children are data not nodes)
        /// this will check both the old area and the new enlarged area and see how much overlap the
        /// new area has with all of our children except for the one we want to add to, and find the
        /// overlap difference which is the bonus/penalty for overlap within ourself after adding a node.
        /// We want to add this node with the smallest overlap penalty.
        /// </summary>
        /// <param name="newRect">Our rect if we added this node</param>
        /// <param name="oldRect">Our rect if we don't add this node</param>
        /// <param name="currChild">Which child are we checking to pair with the node (so we don't test against ourselves)</param>
        private float ComputeOverlapChange(MapRect newRect, MapRect oldRect, int currChild)
        {
            float newOverlap = ComputeOverlap(newRect, currChild);
            float oldOverlap = ComputeOverlap(oldRect, currChild);

            float overlapDifference = newOverlap - oldOverlap;
            return overlapDifference;
        }

        /// <summary>
        /// Given a bounding rectangle, how much overlap does this rectangle have with all of our children
        /// except for the child we want to add to (so we don't test against ourself).
        /// </summary>
        /// <param name="rect">Our bounding rect if we had some hypothetical node added/we add it.</param>
        /// <param name="currChild">The child that we want treat specially in the loop so we don't test against ourself.</param>
        private float ComputeOverlap(MapRect rect, int currChild)
        {
            float overlap = 0.0f;
            int numNodes = NumEntries;
            for (int i = 0; i < numNodes; i++)
            {
                if (i == currChild) { continue; }
                IRStarTreeData childNode = m_children[i];
                overlap += MapRectExtensions.ComputeOverlap(rect, childNode.Extents);
            }
            return overlap;
        }

        private RStarTreeNode ChooseInternalChild(IRStarTreeData node)
        {
            int bestChild = 0;
            float bestAreaChange = float.MaxValue;
            float bestArea = float.MaxValue;

            for (int i = 0, count = NumEntries; i < count; i++)
            {
                IRStarTreeData child = m_children[i];
                MapRect currentBounds = child.Extents;
                MapRect boundsIfAdded = currentBounds;
                boundsIfAdded.ExpandToInclude(node.Extents);

                float boundsIfAddedArea = MapRectExtensions.ComputeArea(boundsIfAdded);
                float areaChange = boundsIfAddedArea - MapRectExtensions.ComputeArea(child.Extents);
                if (areaChange < bestAreaChange)
                {
                    bestChild = i;
                    bestAreaChange = areaChange;
                    bestArea = boundsIfAddedArea;
                }
                else if (areaChange == bestAreaChange)
                {
                    if (boundsIfAddedArea < bestArea)
                    {
                        bestChild = i;
                        bestArea = boundsIfAddedArea;
                    }
                }
            }

            return GetChildNode(bestChild);
        }

        /// <summary>
        /// Split this node that was too big since we decided nodes cannot handle more than MAX_CHILDREN elements.
        /// This is the most important part of the algorithm since the split paths we take are actually more accurate
        /// than the original RTree algorithm.
        /// </summary>
        internal RStarTreeNode Split()
        {
            if (NumEntries < (MIN_CHILDREN*2)) { throw new InvalidOperationException( "Error: cannot split a node that has too few children to fill the minimum for two nodes!" ); }

            Axis bestAxis = DetermineSplitAxis();

            List<IRStarTreeData> sortedList;
            int bestIndex = DetermineSplitIndex(bestAxis, out sortedList);
            return SplitAt(sortedList, bestIndex);
        }

        private Axis DetermineSplitAxis()
        {
            List<IRStarTreeData> childrenToSort = new List<IRStarTreeData>(m_children);
            // Each half keeps at least MIN_CHILDREN entries: split points run from MIN_CHILDREN to
            // NumEntries - MIN_CHILDREN; with 13 entries and min 6, 6 and 7 are tried.
            int maxSplitIndex = NumEntries - MIN_CHILDREN;
            Axis bestAxis = Axis.X;
            float bestValue = float.MaxValue;

            foreach ( Axis axis in Enum.GetValues( typeof(Axis) ) )
            {
                float valueForAxis = 0.0f;
                foreach (Bound bound in Enum.GetValues(typeof(Bound)))
                {
                    childrenToSort.Sort(new RectBoundedSingleAxisComparer<IRStarTreeData>(axis, bound));

                    // The axis with the lowest total margin over both sort orders and all split
                    // points wins.
                    float cost = ComputeAllPossibleSplitCosts(childrenToSort, maxSplitIndex);
                    valueForAxis += cost;
                }

                if (valueForAxis < bestValue)
                {
                    bestAxis = axis;
                    bestValue = valueForAxis;
                }
            }

            return bestAxis;
        }

        private float ComputeAllPossibleSplitCosts( List<IRStarTreeData> sortedChildren, int maxSplit )
        {
            float costSum = 0.0f;
            for ( int k=MIN_CHILDREN; k <= maxSplit; k++ )
            {
                MapRect firstCandidateDistribution = RStarTreeUtils.GetBounds(sortedChildren, 0, k);
                MapRect secondCandidateDistribution = RStarTreeUtils.GetBounds(sortedChildren, k);
                
                float candidateCost = firstCandidateDistribution.ComputeMargin() + secondCandidateDistribution.ComputeMargin();
                costSum += candidateCost;
            }

            return costSum;
        }

        /// <summary>
        /// Get the ideal index for splitting our node into 2 nodes based on the axis provided. This basically just looks
        /// at all permutations that minimize overlap, then resolves ties between them by minimizing area. Once we lexographically
        /// sort our node children by the provided axis, we just test all possible splits and measure which amount is the best by
        /// the algorithm outlined below.
        /// </summary>
        private int DetermineSplitIndex( Axis axis, out List<IRStarTreeData> bestSort )
        {
            int maxSplitPoints = NumEntries - MIN_CHILDREN;
            int bestSplit = MIN_CHILDREN;
            float bestValue = float.MaxValue;
            float bestTiebreakValue = float.MaxValue;
            Bound bestBound = Bound.Lower;

            Dictionary<Bound, List<IRStarTreeData>> sortedByBounds = new Dictionary<Bound, List<IRStarTreeData>>();
            bestSort = null;

            foreach ( Bound bound in Enum.GetValues( typeof(Bound) ) )
            {
                List<IRStarTreeData> children = new List<IRStarTreeData>(m_children);
                children.Sort(new RectBoundedSingleAxisComparer<IRStarTreeData>(axis, bound));
                sortedByBounds.Add(bound, children);

                for (int index = MIN_CHILDREN; index <= maxSplitPoints; index++)
                {
                    MapRect firstCandidateBounds = RStarTreeUtils.GetBounds(children, 0, index);
                    MapRect secondCandidateBounds = RStarTreeUtils.GetBounds(children, index);

                    // Least overlap picks the split; equal overlap falls back to least total area.
                    // The sort order that wins is the one returned.
                    float candidateOverlap = firstCandidateBounds.ComputeOverlap(secondCandidateBounds);
                    if (candidateOverlap < bestValue)
                    {
                        bestSplit = index;
                        bestValue = candidateOverlap;
                        bestTiebreakValue = firstCandidateBounds.ComputeArea() + secondCandidateBounds.ComputeArea();
                        bestBound = bound;
                    }
                    else if (candidateOverlap == bestValue)
                    {
                        float candidateArea = firstCandidateBounds.ComputeArea() + secondCandidateBounds.ComputeArea();
                        if (candidateArea < bestTiebreakValue)
                        {
                            bestSplit = index;
                            bestTiebreakValue = candidateArea;
                            bestBound = bound;
                        }
                    }
                }
            }

            bestSort = sortedByBounds[bestBound];
            return bestSplit;
        }
     
        /// <summary>
        /// Given an index, will split our node and return a new node that contains the split children. Returns the new node.
        /// </summary>
        private RStarTreeNode SplitAt(List<IRStarTreeData> sortedNodesToSplit, int splitIndex)
        {
            // Our node keeps the front of the lexographically sorted data.
            List<IRStarTreeData> myChildren = new List<IRStarTreeData>( MAX_CHILDREN );
            for ( int i=0; i < splitIndex; i++ )
            {
                myChildren.Add(sortedNodesToSplit[i]);
            }
            // This node keeps the front part in a new list; the entries moved to the new node are
            // not in it.
            m_children = myChildren;

            // The new node gets the back of the lexographically sorted data.
            RStarTreeNode newNode = new RStarTreeNode(null, IsLeaf, Level );
            IRStarTreeData newChild;
            for ( int i=splitIndex; i < sortedNodesToSplit.Count; i++ )
            {
                newChild = sortedNodesToSplit[i];
                newNode.AddWithoutResize( newChild );
            }
            
            // recalculate rects
            RecalculateRect();
            newNode.RecalculateRect();

            return newNode;
        }

        internal RStarTreeNode GetChildNode(int index)
        {
            if (IsLeaf) { throw new InvalidOperationException("Error: The children of leaf nodes are not themselves nodes."); }
            if (index >= NumEntries) { throw new IndexOutOfRangeException("We have no child of index " + index); }
            return (RStarTreeNode)m_children[index];
        }

        internal T GetLeafData<T>(int index) where T : IRectBounded
        {
            if (!IsLeaf) { throw new InvalidOperationException("Not a leaf, but asked for leaf data?!"); }
            if (index >= NumEntries) { throw new IndexOutOfRangeException("We have no child of index " + index); }

            RStarLeafData<T> data = (RStarLeafData<T>)m_children[index];
            return data.Data;
        }

        internal bool FindLeafDataInArea<T>( IRectBounded area, out IEnumerable<RStarLeafData<T>> results ) where T : IRectBounded
        {
            List<RStarLeafData<T>> hits = new List<RStarLeafData<T>>();
            bool anyFound = FindDataInAreaRecursive(area, ConvertToSpecificNodeType<RStarLeafData<T>>, hits);
            results = hits;
            return anyFound;
        }

        internal bool FindFullyContainedLeafDataInArea<T>(IRectBounded area, out IEnumerable<RStarLeafData<T>> results) where T : IRectBounded
        {
            List<RStarLeafData<T>> hits = new List<RStarLeafData<T>>();
            bool anyFound = FindFullyContainedDataInAreaRecursive(area, ConvertToSpecificNodeType<RStarLeafData<T>>, hits);
            results = hits;
            return anyFound;
        }

        internal bool FindDataInArea<T>( IRectBounded area, IList<T> results ) where T : IRectBounded
        {
            return FindDataInAreaRecursive(area, ExtractLeafData<T>, results);
        }

        internal bool FindFullyContainedDataInArea<T>(IRectBounded area, IList<T> results) where T : IRectBounded
        {
            return FindFullyContainedDataInAreaRecursive(area, ExtractLeafData<T>, results);
        }

        private T ConvertToSpecificNodeType<T>( IRStarTreeData data ) where T : IRStarTreeData
        {
            return (T)data;
        }

        private T ExtractLeafData<T>( IRStarTreeData data ) where T : IRectBounded
        {
            return ((RStarLeafData<T>)data).Data;
        }

        private bool FindDataInAreaRecursive<T>( IRectBounded area, DataExtractionDelegate<T> dataGetter, IList<T> results ) where T : IRectBounded
        {
            bool anyFound = false;

            int numEntries = NumEntries;
            for ( int i=0; i < numEntries; i++ )
            {
                IRStarTreeData child = m_children[i];

                if (!area.Extents.Intersects(child.Extents)) { continue; }

                if (IsLeaf ) 
                {
                    anyFound = true;
                    results.Add(dataGetter(child));
                    continue;
                }

                if (((RStarTreeNode)child).FindDataInAreaRecursive(area, dataGetter, results))
                {
                    anyFound = true;
                }
            }
            return anyFound;
        }

        private bool FindFullyContainedDataInAreaRecursive<T>( IRectBounded area, DataExtractionDelegate<T> dataGetter, IList<T> results ) where T : IRectBounded
        {
            MapRect areaBounds = area.Extents;
            bool anyFound = false;

            int numEntries = NumEntries;
            for (int i = 0; i < numEntries; i++)
            {
                IRStarTreeData child = m_children[i];

                // Keeps only children whose bounds contain the whole query area, give or take the
                // margin. This is what lets Remove and Contains match exact bounds.
                if (!child.Extents.Contains(areaBounds, MAX_RECT_CONTAINS_MARGIN)) { continue; }

                if (IsLeaf)
                {
                    anyFound = true;
                    results.Add(dataGetter(child));
                    continue;
                }

                // Below the first level, the same containment search runs, so deeper leaves
                // must also contain the area.
                if (((RStarTreeNode)child).FindFullyContainedDataInAreaRecursive(area, dataGetter, results))
                {
                    anyFound = true;
                }
            }
            return anyFound;
        }
    }
}
