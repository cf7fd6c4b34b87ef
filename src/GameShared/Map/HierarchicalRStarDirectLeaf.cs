namespace GameShared.Map
{
  /// <summary>
  /// A hierarchical R* tree entry holding one object; its bounds are the object's bounds.
  /// </summary>
  public class HierarchicalRStarDirectLeaf<T> : HierarchicalRStarLeaf where T : IRectBounded
  {
    public T Contents { get; private set; }

    public override bool IsLeafData
    {
      get { return true; }
    }

    public override MapRect Extents
    {
      get { return this.Contents.Extents; }
    }

    public HierarchicalRStarDirectLeaf(T contents)
    {
      this.Contents = contents;
    }
  }
}
