/*
 * Wraps a single bounded object so it can be stored as a data entry in an R*-tree, taking its
 * bounds from the object.
 */
namespace GameShared.Map
{
  using System;
  using Newtonsoft.Json;
  
  [JsonConverter(typeof(RStarLeafDataConverter))]
  internal class RStarLeafData<T> : IRStarTreeData where T : IRectBounded
  {
	  RStarTreeNode m_parent;

    public T Data { get; private set; }

    public MapRect Extents
    {
      get { return this.Data.Extents; }
    }

    public bool IsLeaf
    {
      // Always throws: this is data, not a node, so its leaf status should never be asked for.
      get { throw new InvalidOperationException("Error: should never need to know whether non-node data is a leaf."); }
    }

    public RStarTreeNode Parent
    {
      get
      {
        return m_parent;
      }
      // Accepts only a parent node whose IsLeaf is true, and throws otherwise.
      set
      {
        if (!value.IsLeaf)
        {
          throw new Exception("Error: Tried to add leaf data to a node that was not a leaf!");
        }
        m_parent = value;
      }
    }

    public RStarLeafData(T data)
    {
      this.Data = data;
    }
  }
}
