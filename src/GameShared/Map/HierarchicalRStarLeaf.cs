namespace GameShared.Map
{
  /// <summary>
  /// An entry of a hierarchical R* tree: either leaf data holding an object
  /// (<see cref="HierarchicalRStarDirectLeaf{T}"/>) or a reference naming a sub-tree by ID
  /// (<see cref="HierarchicalRStarReferenceLeaf"/>).
  /// </summary>
  public abstract class HierarchicalRStarLeaf : IRectBounded
  {
    /// <summary>
    /// True when this entry holds an object, false when it refers to a sub-tree.
    /// </summary>
    public abstract bool IsLeafData { get; }

    public abstract MapRect Extents { get; }
  }
}
