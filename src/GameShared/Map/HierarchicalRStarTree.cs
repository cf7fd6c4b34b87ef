/*
 * Searches a two-level spatial index whose root RStarTree holds two kinds of entry: direct entries
 * that carry an object of type T, and reference entries that carry the long ID of a subtree kept
 * in a deferred cache. A search queries the root for entries overlapping the area, collects direct
 * entries, and follows each reference into its subtree, recursing the same way.
 * FindLoadedObjectsInArea answers at once and uses only subtrees already in the cache.
 * FindObjectsInAreaDeferred asks the cache for every referenced subtree and resolves once all of
 * those nested searches finish. Only the root is marked for JSON; subtrees are reached through the
 * cache.
 */
namespace GameShared.Map
{
  using Newtonsoft.Json;
  using System.Collections.Generic;
  using Turbine.Threading.Deferrable;

  [JsonObject(MemberSerialization.OptIn)]
  public class HierarchicalRStarTree<T> where T : IRectBounded
  {
    /// <summary>
    /// Stays null after the one-argument constructor until Root is assigned, for example by JSON
    /// through the private setter; both searches read it directly, so it must be set before
    /// searching.
    /// </summary>
    protected RStarTree<HierarchicalRStarLeaf> rootTree;
    protected IDeferredObjectCache<long, RStarTree<HierarchicalRStarLeaf>> subTrees;

    [JsonProperty]
    internal RStarTree<HierarchicalRStarLeaf> Root
    {
      get { return this.rootTree; }
      private set { this.rootTree = value; }
    }

    internal IEnumerable<KeyValuePair<long, RStarTree<HierarchicalRStarLeaf>>> SubTrees
    {
      get { return this.subTrees.GetAllCachedEntries(); }
    }

    public HierarchicalRStarTree(IDeferredObjectCache<long, RStarTree<HierarchicalRStarLeaf>> subTrees)
    {
      this.subTrees = subTrees;
    }

    public HierarchicalRStarTree(IDeferredObjectCache<long, RStarTree<HierarchicalRStarLeaf>> subTrees, RStarTree<HierarchicalRStarLeaf> rootTree)
    {
      this.subTrees = subTrees;
      this.rootTree = rootTree;
    }

    /// <summary>
    /// Reuses listToFill after clearing it, or makes a new list, and returns that same list. A
    /// reference to a subtree that is not cached is skipped, so results can miss objects in areas
    /// not yet loaded.
    /// </summary>
    public IEnumerable<T> FindLoadedObjectsInArea(IRectBounded extents, IList<T> listToFill = null)
    {
      if (listToFill == null)
      {
        listToFill = new List<T>();
      }
      else
      {
        listToFill.Clear();
      }
      FindObjectsInTree(this.rootTree, extents, listToFill);
      return listToFill;
    }

    /// <summary>
    /// Adds matches to the shared results list and uses TryGetCached, so it never waits on a load.
    /// </summary>
    void FindObjectsInTree(RStarTree<HierarchicalRStarLeaf> tree, IRectBounded extents, IList<T> results)
    {
      foreach (var someLeaf in tree.FindItemsInArea(extents, null))
      {
        if (someLeaf.IsLeafData)
        {
          results.Add(((HierarchicalRStarDirectLeaf<T>)someLeaf).Contents);
        }
        else
        {
          var referenceLeaf = (HierarchicalRStarReferenceLeaf)someLeaf;
          long subtreeID = referenceLeaf.ID;
          RStarTree<HierarchicalRStarLeaf> subTree;
          if (this.subTrees.TryGetCached(subtreeID, out subTree))
          {
            FindObjectsInTree(subTree, extents, results);
          }
        }
      }
    }

    /// <summary>
    /// The returned promise resolves to the same list that is filled in place, once every nested
    /// subtree search has completed.
    /// </summary>
    public IPromise<IEnumerable<T>> FindObjectsInAreaDeferred(IRectBounded extents, IList<T> listToFill = null)
    {
      if (listToFill == null)
      {
        listToFill = new List<T>();
      }
      else
      {
        listToFill.Clear();
      }
      return FindObjectsInTreeDeferred(this.rootTree, extents, listToFill)
          .Then<IEnumerable<T>>(() => listToFill);
    }

    /// <summary>
    /// Direct matches are added at once; each reference adds a promise that loads the subtree and
    /// then searches it. WhenAll joins those promises, so a tree with no references gives a promise
    /// over an empty set.
    /// </summary>
    IPromise FindObjectsInTreeDeferred(RStarTree<HierarchicalRStarLeaf> tree, IRectBounded extents, IList<T> results)
    {
      IList<IPromise> needToLoadSubtreesPromises = new List<IPromise>();
      foreach (var someLeaf in tree.FindItemsInArea(extents, null))
      {
        if (someLeaf.IsLeafData)
        {
          // Continuations from many nested searches write into one list, so each add is done under
          // a lock on it.
          lock (results)
          {
            results.Add(((HierarchicalRStarDirectLeaf<T>)someLeaf).Contents);
          }
        }
        else
        {
          var referenceLeaf = (HierarchicalRStarReferenceLeaf)someLeaf;
          long subtreeID = referenceLeaf.ID;
          needToLoadSubtreesPromises.Add(
              GetSubtree(subtreeID)
                  .ThenWaitFor(subTree => FindObjectsInTreeDeferred(subTree, extents, results))
          );
        }
      }
      return Deferred.WhenAll(needToLoadSubtreesPromises);
    }

    protected IPromise<RStarTree<HierarchicalRStarLeaf>> GetSubtree(long id)
    {
      return this.subTrees.Get(id);
    }
  }
}
