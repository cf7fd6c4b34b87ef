/*
 * Keeps a set of unique items in recency order. A linked list holds the order, least recently used
 * at the front, and a dictionary maps each item to its list node, so Contains, Remove and Mark do
 * not scan the list. Add and Mark put an item at the back; PopFirst takes items from the front.
 * Every change updates both structures together, so the count and the membership stay the same in
 * each.
 */
namespace GameShared.Map
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  public class LeastRecentlyUsedCache<T> : ICollection<T>
  {
    LinkedList<T> objects = new LinkedList<T>();
    /// <summary>
    /// Keyed by the item itself, so items must be unique; Dictionary.Add rejects a duplicate key.
    /// </summary>
    IDictionary<T, LinkedListNode<T>> objectMapping = new Dictionary<T, LinkedListNode<T>>();

    public int Count
    {
      get { return this.objects.Count; }
    }

    #region ICollection implementation

    /// <summary>
    /// Virtual, so a subclass can make every mutating method throw InvalidOperationException.
    /// </summary>
    public virtual bool IsReadOnly
    {
      get { return false; }
    }

    public void Add(T item)
    {
      if (this.IsReadOnly)
      {
        throw new InvalidOperationException("The collection is readonly.");
      }

      var node = objects.AddLast(item);
      this.objectMapping.Add(item, node);
    }

    public void Clear()
    {
      if (this.IsReadOnly)
      {
        throw new InvalidOperationException("The collection is readonly.");
      }

      this.objects.Clear();
      this.objectMapping.Clear();
    }

    public bool Contains(T item)
    {
      return this.objectMapping.ContainsKey(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      this.objects.CopyTo(array, arrayIndex);
    }

    #endregion

    #region IEnumerable implementation

    public IEnumerator<T> GetEnumerator()
    {
      return objects.GetEnumerator();
    }

    public bool Remove(T item)
    {
      if (this.IsReadOnly)
      {
        throw new InvalidOperationException("The collection is readonly.");
      }

      LinkedListNode<T> node;
      if (!objectMapping.TryGetValue(item, out node)) { return false; }
      objects.Remove(node);
      this.objectMapping.Remove(item);
      return true;
    }

    #endregion

    #region IEnumerable implementation

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Moves an existing item to the most-recent end, reusing its node. An item that is not present
    /// throws KeyNotFoundException.
    /// </summary>
    public void Mark(T item)
    {
      if (this.IsReadOnly)
      {
        throw new InvalidOperationException("The collection is readonly.");
      }

      LinkedListNode<T> node;
      if (!objectMapping.TryGetValue(item, out node))
      {
        throw new KeyNotFoundException(string.Format("Error: item not present in LRU: {0}", item));
      }
      objects.Remove(node);
      objects.AddLast(node);
    }

    /// <summary>
    /// Removes up to num least-recently-used items and returns them oldest first. The count is
    /// capped, so with 3 items PopFirst(5) returns all 3, and zero or a negative num returns an
    /// empty list.
    /// </summary>
    public IEnumerable<T> PopFirst(int num)
    {
      if (this.IsReadOnly)
      {
        throw new InvalidOperationException("The collection is readonly.");
      }

      num = Math.Min(objects.Count, num);
      List<T> objectsRemoved = new List<T>();
      for (int i = 0; i < num; i++)
      {
        T item = objects.First.Value;
        objectsRemoved.Add(item);
        objects.RemoveFirst();
        this.objectMapping.Remove(item);
      }
      return objectsRemoved;
    }
  }
}
