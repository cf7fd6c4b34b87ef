namespace GameShared.Map
{
  /// <summary>
  /// A hierarchical R* tree entry standing for a whole sub-tree: it keeps the sub-tree's bounds
  /// and the ID under which the sub-tree is cached.
  /// </summary>
  public class HierarchicalRStarReferenceLeaf : HierarchicalRStarLeaf
  {
    private readonly MapRect extents;

    public long ID { get; private set; }

    public override bool IsLeafData
    {
      get { return false; }
    }

    public override MapRect Extents
    {
      get { return this.extents; }
    }

    public HierarchicalRStarReferenceLeaf(MapRect extents, long id)
    {
      this.extents = extents;
      this.ID = id;
    }
  }
}
