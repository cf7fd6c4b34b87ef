/*
 * Wraps an IList<T> so each change made through it raises CollectionChanged after the underlying
 * list is updated, with the affected item and its index in the event args. Clear is the exception:
 * it raises CollectionClearing while the items are still present, then a Reset. Only calls through
 * this wrapper raise events; changes made directly to a shared base list do not.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Turbine.Collections
{

  public class NotifyList<T> : INotifyList<T>
  {

    /// <summary>
    /// Every member delegates to this store; a subclass can read it or replace it, and replacing it
    /// raises no event.
    /// </summary>
    protected IList<T> BaseList { get; set; }

    public NotifyList()
    {
      BaseList = new List<T>();
    }

    /// <summary>
    /// Wraps the given list without copying it, so the caller and this wrapper share the same
    /// items.
    /// </summary>
    public NotifyList(IList<T> baseList)
    {
      BaseList = baseList;
    }

    /// <summary>
    /// Copies the items into a new List&lt;T&gt;, so the wrapper owns its storage.
    /// </summary>
    public NotifyList(IEnumerable<T> items)
    {
      BaseList = new List<T>(items);
    }

    // IList<T>

    public int IndexOf(T item)
    {
      return BaseList.IndexOf(item);
    }

    public void Insert(int index, T item)
    {
      BaseList.Insert(index, item);
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
    }

    public void RemoveAt(int index)
    {
      // The item is read before removal so the Remove event can carry it.
      var removedItem = BaseList[index];
      BaseList.RemoveAt(index);
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem, index));
    }

    public T this[int index] {
      get { return BaseList[index]; }
      set {
        var oldItem = BaseList[index];
        // Assigning a value equal to the current one leaves the list untouched and raises no
        // Replace event.
        if (Equals(oldItem, value)) return;
        BaseList[index] = value;
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldItem, index));
      }
    }


    // ICollection<T> implementation

    public void Add(T item)
    {
      BaseList.Add(item);
      // After the append the new item sits at Count - 1; for example, adding to a three-item list
      // reports index 3.
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, BaseList.Count - 1));
    }


    public void Clear()
    {
      // This is raised first so that handlers can still read the items that are about to go.
      OnCollectionClearing(EventArgs.Empty);
      BaseList.Clear();
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }


    public bool Contains(T item)
    {
      return BaseList.Contains(item);
    }


    public void CopyTo(T[] array, int arrayIndex)
    {
      BaseList.CopyTo(array, arrayIndex);
    }


    public int Count {
      get { return BaseList.Count; }
    }


    public bool IsReadOnly {
      get { return BaseList.IsReadOnly; }
    }


    public bool Remove(T item)
    {
      // Only the first matching item is removed, and its Remove event comes from RemoveAt.
      var index = BaseList.IndexOf(item);
      if (index != -1) {
        RemoveAt(index);
        return true;
      }
      return false;
    }


    public IEnumerator<T> GetEnumerator()
    {
      return BaseList.GetEnumerator();
    }


    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return BaseList.GetEnumerator();
    }


    // INotifyCollection<T> implementation

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
    {
      // The delegate is read once into a local, so the null check and the call use the same
      // handler list.
      var collectionChanged = CollectionChanged;
      if (collectionChanged != null) {
        collectionChanged(this, args);
      }
    }


    // INotifyCollectionClearing implementation

    public event EventHandler<EventArgs> CollectionClearing;

    protected virtual void OnCollectionClearing(EventArgs args)
    {
      var collectionClearing = CollectionClearing;
      if (collectionClearing != null) {
        collectionClearing(this, args);
      }
    }

  }

}
