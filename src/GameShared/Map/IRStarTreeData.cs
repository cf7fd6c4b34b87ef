/*
 * Rect-bounded item in an RStar tree that knows its parent node and whether it is a leaf.
 */
using Newtonsoft.Json;

namespace GameShared.Map
{
    internal interface IRStarTreeData : IRectBounded
    {
		bool IsLeaf { get; }
		RStarTreeNode Parent { get; set; }
    }
}
