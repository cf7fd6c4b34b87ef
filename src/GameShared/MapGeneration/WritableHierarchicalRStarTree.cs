/*
 * Converts a flat R*-tree into a hierarchy of smaller R*-trees that can be written out separately.
 * The source tree's root becomes the root tree, and each leaf entry is wrapped as a direct leaf.
 * Wherever a tree is taller than the height limit, the nodes just above the cut level become leaf
 * nodes. Their children are replaced by reference leaves carrying fresh IDs, and each detached
 * branch becomes its own subtree in the pool, pruned again in the same way. WriteStaticData passes
 * the whole hierarchy to the writer, and SerializeSubtrees writes out the pooled subtrees.
 */
using System.Collections.Generic;
using GameShared.Map;

namespace GameShared.MapGeneration
{
    public class WritableHierarchicalRStarTree<T> : HierarchicalRStarTree<T> where T : IRectBounded
    {
        private IStaticDataWriter<WritableHierarchicalRStarTree<T>> writer;
        private long nextRefID = 0;

        private IWritableDeferredObjectCache<long, RStarTree<HierarchicalRStarLeaf>> writableSubTreePool;

        public WritableHierarchicalRStarTree(RStarTree<T> treeToInitFrom, int maxLevelsPerTree, IStaticDataWriter<WritableHierarchicalRStarTree<T>> writer,
            IWritableDeferredObjectCache<long, RStarTree<HierarchicalRStarLeaf>> subtreePool)
            : base(subtreePool)
        {
            this.writer = writer;
            this.writableSubTreePool = subtreePool;
            InitFromFullRStarTree(treeToInitFrom, maxLevelsPerTree);
        }

        private void InitFromFullRStarTree(RStarTree<T> treeToInitFrom, int maxLevelsPerTree)
        {
            rootTree = new RStarTree<HierarchicalRStarLeaf>();
            rootTree.Count = treeToInitFrom.Count;
            rootTree.Root = treeToInitFrom.GetRoot();
            ReplaceLeaves(rootTree);

            PruneTreeAtLevel(rootTree, maxLevelsPerTree);
        }

        private void PruneTreeAtLevel(RStarTree<HierarchicalRStarLeaf> tree, int maxTreeHeight)
        {
            var root = tree.GetRoot();
            // Example: with a root at level 5 and a limit of 3, the cut level is 2. Each level-3
            // node becomes a leaf node, its level-2 children become subtrees, and the root tree's
            // levels are renumbered to run from 0 to 2.
            int level = root.Level - maxTreeHeight;
            // A root level below the limit leaves the tree whole; a root level equal to the limit
            // is still cut, at level 0.
            if (level < 0) return;
            RecursivelyPruneAtLevel(root, tree, level, maxTreeHeight);
            // Recounted because entries below the cut now sit in subtrees, while the root tree
            // holds reference leaves for them.
            tree.Count = CountLeaves(tree);
        }

        private void RecursivelyPruneAtLevel(RStarTreeNode node, RStarTree<HierarchicalRStarLeaf> tree, int level, int maxTreeHeight)
        {
            if (node.Level == level + 1)
            {
                MakeSubtreesOfChildren(node, tree, maxTreeHeight);
            }
            else if (!node.IsLeaf)
            {
                //make copy because we have to fix-up tree, which changes children of node during iteration
                var numChildren = new List<IRStarTreeData>(node.Children);
                foreach(RStarTreeNode child in numChildren)
                {      
                    RecursivelyPruneAtLevel(child, tree, level, maxTreeHeight);
                }
            }
        }

        private void MakeSubtreesOfChildren(RStarTreeNode node, RStarTree<HierarchicalRStarLeaf> tree,int maxTreeHeight)
        {            
            // The new leaf node takes the old node's place and extents; the old node keeps its
            // children for the loop below.
            var leafNode = ReplaceWithNewLeaf(node);
            // With a limit of 1 the cut node is the root itself, so the new leaf node becomes the
            // tree's root.
            if (leafNode.Parent == null)
            {
                tree.Root = leafNode;
            }
            // The new node starts at level 0, so every ancestor is renumbered upward from it.
            FixUpParentLevels(leafNode);

            var numChildren = new List<IRStarTreeData>(node.Children);
            foreach (RStarTreeNode child in numChildren)
            {
                // Moves the child under the new leaf node as a reference leaf and registers the
                // detached branch as a subtree under the returned ID.
                long refID = ReplaceInternalNodeWithReference(child, leafNode);
                RStarTree<HierarchicalRStarLeaf> subTree;
                if (!subTrees.TryGetCached(refID, out subTree))
                {
                    throw new KeyNotFoundException("Could not find subtree we supposedly created: " + refID);
                }
                // Recurses so that a subtree still taller than the limit is split again.
                PruneTreeAtLevel(subTree, maxTreeHeight);
            }
        }

        private void ReplaceLeaves(RStarTree<HierarchicalRStarLeaf> tree)
        {
            IEnumerable<RStarLeafData<T>> leafData;

            tree.Root.FindLeafDataInArea(tree.Extents, out leafData);
            foreach (var leaf in leafData)
            {
                HierarchicalRStarDirectLeaf<T> newData = new HierarchicalRStarDirectLeaf<T>(leaf.Data);
                // Wraps each original object in a direct leaf and puts it back under the same
                // parent.
                ReplaceWithLeafData(leaf, leaf.Parent, newData);
            }
        }

        private long ReplaceInternalNodeWithReference(RStarTreeNode node, RStarTreeNode parent)
        {
            var refID = GetNextRefID();
            var leaf = new HierarchicalRStarReferenceLeaf(node.Extents, refID);
            ReplaceWithLeafData(node, parent, leaf);
            MakeSubtree(refID, node);
            return refID;
        }

        private RStarTreeNode ReplaceWithNewLeaf(RStarTreeNode node)
        {
            // Created as a leaf at level 0; the old node is detached from its parent but keeps its
            // children.
            var leaf = new RStarTreeNode(node.Parent, true, 0);
            leaf.Extents = node.Extents;
            if (node.Parent != null)
            {
                node.Parent.Children.Remove(node);
                node.Parent.Children.Add(leaf);
                node.Parent = null;
            }
            
            return leaf;
        }

        private void ReplaceWithLeafData(IRStarTreeData node, RStarTreeNode parent, HierarchicalRStarLeaf newData)
        {
            var leafData = new RStarLeafData<HierarchicalRStarLeaf>(newData);
            if (node.Parent != null)
            {
                // Removes the node from its current parent, which can differ from the new parent;
                // during pruning it is the old node being replaced.
                node.Parent.Children.Remove(node);
            }
            leafData.Parent = parent;

            parent.Children.Add(leafData);
        }

        private  void MakeSubtree(long referenceID, RStarTreeNode node)
        {
            var newTree = new RStarTree<HierarchicalRStarLeaf>();
            // Detached so that the branch's root has no parent within its own tree.
            node.Parent = null;
            newTree.Root = node;
            newTree.Count = CountLeaves(newTree);
            subTrees.Add(referenceID, newTree);
        }

        private void FixUpParentLevels(RStarTreeNode node)
        {
            var parent = node.Parent;
            var level = node.Level;
            while (parent != null)
            {
                level += 1;
                parent.Level = level;
                parent = parent.Parent;
            }
        }

        private long GetNextRefID()
        {
            // IDs start at 0 and rise by one per reference within this instance, so each subtree
            // in one conversion gets its own key.
            var newRefID = nextRefID;
            nextRefID++;
            return newRefID;
        }

        private int CountLeaves(RStarTree<HierarchicalRStarLeaf> tree)
        {
            int count = 0;
            foreach (var i in tree)
            {
                count++;
            }
            return count;
        }

        public void WriteStaticData()
        {
            writer.WriteStaticData(this);
        }

        internal void SerializeSubtrees(IFileOutputLocator locator)
        {
            writableSubTreePool.WriteStaticData(locator);
        }
    }
}
