/*
 * Presents a read-only, optionally filtered and sorted view of a source list without copying its
 * items. indexMap holds, in view order, the source index of each visible item, and indexed reads
 * go through it. Setting Source, ItemFilter or ItemComparer rebuilds the map in ChangeSource and
 * reports the change as a Remove of all old items followed by an Add of all new ones. When the
 * source raises INotifyCollectionChanged, its events are turned into in-place map edits and
 * view-relative events by AddItems, RemoveItems, MoveItems, ReplaceItems and ResetItems.
 * Enumerators capture collectionVersion and fail once it moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Turbine.Collections
{

  public class NotifyListView<T> : DisposableObject, IList<T>, INotifyCollectionChanged, INotifyCollectionClearing
  {

    /// <summary>
    /// Holds the source indices of the visible items, in view order. For example, source [b, a, c]
    /// with c hidden and a comparer ordering by letter gives [1, 0]. Without a comparer the entries
    /// are ascending.
    /// </summary>
    private IList<int> indexMap = new List<int>();
    private IList<T> source;
    /// <summary>
    /// The incremental map edits bump this value. Enumerators only test it for equality, so its
    /// starting value does not matter.
    /// </summary>
    private int collectionVersion = -1;
    private ItemFilter<T> itemFilter;
    private IComparer<T> itemComparer;

    public NotifyListView()
    {
    }

    public NotifyListView(IList<T> source)
    {
      Guard.Argument.IsNotNull(source, "source");
      Source = source;
    }

    protected override void OnDisposed()
    {
      // Going through the Source setter unsubscribes from the source and raises a Remove for every
      // visible item.
      Source = null;
      base.OnDisposed();
    }

    /// <summary>
    /// True means the item is hidden, because the map keeps only items for which this is false.
    /// With no filter set, nothing is hidden.
    /// </summary>
    public bool IsFiltered(T item)
    {
      return ItemFilter != null && ItemFilter(item);
    }

    public void Refresh()
    {
      // Passing the same list as old and new makes ChangeSource rebuild the map, and it raises
      // events only if the visible indices changed.
      ChangeSource(Source, Source);
    }


    public IList<T> Source {
      get { return source; }
      set {
        // This is a reference comparison, so assigning the current list again does nothing;
        // Refresh is the way to force a rebuild.
        if (source == value) {
          return;
        }

        // Handlers come off the old source before the switch, so it can no longer edit the map.
        // They are then attached to whatever ChangeSource stored, and either source may be null.
        var sourceNotify = source as INotifyCollectionChanged;
        if (sourceNotify != null) {
          sourceNotify.CollectionChanged -= OnSourceChanged;
        }
        var sourceClearing = source as INotifyCollectionClearing;
        if (sourceClearing != null) {
          sourceClearing.CollectionClearing -= OnSourceClearing;
        }

        ChangeSource(source, value);

        sourceNotify = source as INotifyCollectionChanged;
        if (sourceNotify != null) {
          sourceNotify.CollectionChanged += OnSourceChanged;
        }
        sourceClearing = source as INotifyCollectionClearing;
        if (sourceClearing != null) {
          sourceClearing.CollectionClearing += OnSourceClearing;
        }
      }
    }


    private void ChangeSource(IList<T> oldSource, IList<T> newSource)
    {
      // Every source item is numbered before filtering, so each kept entry records its real
      // position in the source.
      var currentIndex = 0;
      var mapping =
          (
              from index_item in (
                  from item in (newSource ?? Enumerable.Empty<T>()) select new { item, itemIndex = currentIndex++ })
              where !IsFiltered(index_item.item)
              select new { Index = index_item.itemIndex, Item = index_item.item }
          );
      if (ItemComparer != null) {
        // OrderBy is stable, so items the comparer treats as equal keep their source order.
        mapping = mapping.OrderBy(e => e.Item, ItemComparer);
      }

      var newIndexMap =
          (from entry in mapping
           select entry.Index).ToList();


      // When the source is unchanged and the visible indices match entry for entry, nothing is
      // raised, so a Refresh with no effect stays silent.
      if (Equals(oldSource, newSource) &&
          IEnumerableExtensions.SafeSequenceEqual(indexMap, newIndexMap)) {
        return;
      }

      if (oldSource != null && indexMap.Count > 0) {
        // The enumerator reads oldSource through the old indexMap, so the Remove event lists the
        // items exactly as the view showed them before the switch.
        var enumerator = new NotifyListViewEnumerator(this, oldSource);
        var removedItems = new T[indexMap.Count];
        for (int i = 0; enumerator.MoveNext(); i++) {
          removedItems[i] = enumerator.Current;
        }
        var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems, 0);
        CollectionChanged?.Invoke(this, args);
      }

      // The fields change only between the Remove and Add events, so each handler sees a view that
      // matches the event it receives.
      source = newSource;
      indexMap = newIndexMap;

      if (newSource != null && indexMap.Count > 0) {
        // this.ToArray() enumerates through the new map, and all visible content is reported as
        // one Add at index 0.
        var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, this.ToArray(), 0);
        CollectionChanged?.Invoke(this, args);
      }
    }

    public ItemFilter<T> ItemFilter {
      get { return itemFilter; }
      set {
        // This is a reference comparison, so assigning the same delegate again skips the rebuild.
        if (itemFilter == value) {
          return;
        }
        itemFilter = value;
        Refresh();
      }
    }

    public IComparer<T> ItemComparer {
      get { return itemComparer; }
      set {
        // This is a reference comparison, so assigning the same comparer instance again skips the
        // rebuild.
        if (itemComparer == value) {
          return;
        }
        itemComparer = value;
        Refresh();
      }
    }

    // Change event handlers

    private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action) {
        case NotifyCollectionChangedAction.Add:
          AddItems(e);
          break;
        case NotifyCollectionChangedAction.Move:
          MoveItems(e);
          break;
        case NotifyCollectionChangedAction.Remove:
          RemoveItems(e);
          break;
        case NotifyCollectionChangedAction.Replace:
          ReplaceItems(e);
          break;
        case NotifyCollectionChangedAction.Reset:
          ResetItems(e);
          break;
      }
    }

    private void AddItems(NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems?.Count == 0) {
        return;
      }
      var offset = 0;
      // count is the number of items added to the source, hidden or not, and every later source
      // index moves by this amount.
      var count = e.NewItems.Count;

      if (ItemComparer == null) {
        if (ItemFilter == null) {
          // With neither a filter nor a comparer the map is the identity, so the new entries go in
          // at the same position in the view as in the source.
          indexMap.InsertRange(e.NewStartingIndex, Turbine.Linq.Generate.Range(e.NewStartingIndex, count));

          // For example, with map [0,1,2] and two items added at source 1, the old entries 1 and 2
          // now sit at positions 3 and 4 and become 3 and 4.
          for (var i = e.NewStartingIndex + count; i < indexMap.Count; ++i) {
            indexMap[i] += count;
          }

          // The source's own Add event args are forwarded, because view and source indices
          // coincide in this case; a Move or Replace is reported as an Add of its new items.
          CollectionChanged?.Invoke(this, e.Action == NotifyCollectionChangedAction.Add ? e
              : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems, e.NewStartingIndex));
          ++collectionVersion;
          return;
        }

        int[] itemMapOffsets;
        // These are the offsets within NewItems of the items the filter keeps; three new items
        // with the middle one hidden give [0, 2].
        itemMapOffsets =
            (from index_item in
                 (from item in e.NewItems.OfType<T>()
                  select new { item, itemOffset = offset++ })
             where !IsFiltered(index_item.item)
             select index_item.itemOffset).ToArray();

        // The map is ascending on this path, so the insertion point is found by search. A negative
        // result is complemented into an insertion position, as with BinarySearch.
        var insertIndex = indexMap.GetLowerBound(e.NewStartingIndex);
        if (insertIndex < 0) {
          insertIndex = ~insertIndex;
        }
        var itemCount = itemMapOffsets.Length;
        indexMap.InsertRange(insertIndex, from io in itemMapOffsets select e.NewStartingIndex + io);
        // Entries after the inserted block shift by the full count, hidden new items included. For
        // example, map [0,2,5] with 3 items added at source 3, offsets [0,2] and insertIndex 2
        // becomes [0,2,3,5,5] and then [0,2,3,5,8].
        for (var i = insertIndex + itemCount; i < indexMap.Count; ++i) {
          indexMap[i] += count;
        }

        if (itemCount > 0) {
          var changedItems =
              (from io in itemMapOffsets
               select e.NewItems[io]).ToList();
          // The start index reported here is the view index at which the items were inserted.
          var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, changedItems, insertIndex);
          CollectionChanged?.Invoke(this, args);
          ++collectionVersion;
        }
      }

      else {
        // These are the visible new items with their final source indices, sorted by the comparer
        // so they can be merged into the already sorted map in a single pass.
        var itemMapEntries =
            (from index_item in
                 (from item in e.NewItems.OfType<T>()
                  select new { item, itemOffset = offset++ })
             where !IsFiltered(index_item.item)
             select new { SourceIndex = e.NewStartingIndex + index_item.itemOffset, Item = index_item.item }
            ).OrderBy(i => i.Item, ItemComparer).ToArray();

        if (itemMapEntries.Length == 0) {
          // When no new item is visible the view's contents do not change. Only the source indices
          // at or past the insertion point move, and no event is raised.
          for (var i = 0; i < indexMap.Count; ++i) {
            if (indexMap[i] >= e.NewStartingIndex) {
              indexMap[i] += count;
              ++collectionVersion;
            }
          }
          return;
        }

        var itemMapEntryCount = itemMapEntries.Length;
        var itemMapEntryIndex = 0;
        var nextItemMapEntry = itemMapEntries[itemMapEntryIndex];
        var lastPendingEventIndex = -1;
        var lastPendingEventMapIndex = -1;
        var pendingEventCount = 0;

        // This loop merges the sorted new entries into the map. Each existing entry is first
        // shifted past the inserted block, and any new entries that sort strictly before its item
        // are inserted in front of it. A new item that ties with an existing one therefore lands
        // after it.
        for (var index = 0; index < indexMap.Count; index++) {
          var sourceIndex = indexMap[index];
          if (sourceIndex >= e.NewStartingIndex) {
            sourceIndex += count;
            indexMap[index] = sourceIndex;
            ++collectionVersion;
          }
          // Source already holds the new items, so the index must be shifted before the right item
          // can be read.
          var item = Source[sourceIndex];
          while (nextItemMapEntry != null && ItemComparer.Compare(item, nextItemMapEntry.Item) > 0) {
            indexMap.Insert(index, nextItemMapEntry.SourceIndex);
            ++collectionVersion;

            // Inserts at consecutive view positions are collected into one pending Add. A gap
            // raises the run built so far and starts a new one.
            if (lastPendingEventIndex + pendingEventCount == index) {
              ++pendingEventCount;
            }
            else {
              if (pendingEventCount > 0) {
                // Raise pending event
                var newItems =
                  (from mapIndex in Turbine.Linq.Generate.Range(lastPendingEventMapIndex, pendingEventCount)
                   select itemMapEntries[mapIndex].Item)
                   .ToList();

                var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems, lastPendingEventIndex);
                CollectionChanged?.Invoke(this, args);
              }
              lastPendingEventIndex = index;
              lastPendingEventMapIndex = itemMapEntryIndex;
              pendingEventCount = 1;
            }

            if (++itemMapEntryIndex < itemMapEntries.Length) {
              nextItemMapEntry = itemMapEntries[itemMapEntryIndex];
            }
            else {
              nextItemMapEntry = null;
            }

            // This keeps index on the existing entry that was pushed right by the insert.
            ++index;
          }
        }

        // Any leftover new entries sort after every existing item and are appended to the map.
        // They either extend the pending run or start a new run at the old end.
        if (itemMapEntryIndex < itemMapEntryCount) {
          var itemMapEntriesLeft = itemMapEntryCount - itemMapEntryIndex;

          var newIndex = indexMap.Count;

          indexMap.AddRange(from item in itemMapEntries.Skip(itemMapEntryIndex) select item.SourceIndex);

          if (lastPendingEventIndex + pendingEventCount == indexMap.Count) {
            pendingEventCount += itemMapEntriesLeft;
          }
          else {
            if (pendingEventCount > 0) {
              // Raise pending event
              var newItems =
                (from mapIndex in Turbine.Linq.Generate.Range(lastPendingEventMapIndex, pendingEventCount)
                 select itemMapEntries[mapIndex].Item)
                 .ToList();

              var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems, lastPendingEventIndex);
              CollectionChanged?.Invoke(this, args);
            }
            lastPendingEventIndex = newIndex;
            lastPendingEventMapIndex = itemMapEntryIndex;
            pendingEventCount = itemMapEntriesLeft;
          }
        }

        // This raises the final run, so each run of adjacent inserted positions produces exactly
        // one Add.
        if (pendingEventCount > 0) {
          var newItems = (from mapIndex in Turbine.Linq.Generate.Range(lastPendingEventMapIndex, pendingEventCount) 
                          select itemMapEntries[mapIndex].Item).ToArray();
          var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems, lastPendingEventIndex);
          CollectionChanged?.Invoke(this, args);
        }
      }
    }

    private void RemoveItems(NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems?.Count == 0) {
        return;
      }
      // The removed source range runs from OldStartingIndex up to, but not including, rangeEnd.
      var rangeIndex = e.OldStartingIndex;
      var rangeEnd = e.OldStartingIndex + e.OldItems.Count;
      var rangeMapIndex = -1;
      var removedItems = new List<T>(e.OldItems.Count);
      var pendingRemovalCount = e.OldItems.Count;

      // The map is walked backwards, so cutting out a run does not move the positions still to be
      // visited. Each Remove event's index is also valid in the view as it stands when that event
      // is raised.
      for (var index = indexMap.Count - 1; index >= 0; --index) {
        var sourceIndex = indexMap[index];
        if (rangeEnd <= sourceIndex) {
          // Entries past the range shift down by the full removed count, because they index into
          // the source.
          indexMap[index] = sourceIndex - e.OldItems.Count;
          ++collectionVersion;
        }
        else if (sourceIndex >= rangeIndex) {
          // A range entry that is not directly before the current run ends that run. The run is
          // then reported and cut from the map before a new one starts.
          if (removedItems.Count > 0 && index + 1 != rangeMapIndex) {
            // Raise pending event
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems, rangeMapIndex);
            CollectionChanged?.Invoke(this, args);
            indexMap.RemoveRange(rangeMapIndex, removedItems.Count);
            ++collectionVersion;

            pendingRemovalCount -= removedItems.Count;
            removedItems.Clear();
          }
          // The item is taken from the event args by its offset in the removed range, because the
          // source no longer holds it.
          var removedItem = (T)e.OldItems[sourceIndex - e.OldStartingIndex];
          // Inserting at the front keeps the run in view order while the walk goes backwards.
          removedItems.Insert(0, removedItem);
          rangeMapIndex = index;
        }
      }

      // For example, map [1,4,2,6] with source items 2 and 3 removed becomes [1,2,2,4] after the
      // shifts. One Remove is then raised at view index 2, which leaves [1,2,4].
      if (removedItems.Count > 0) {
        // Raise pending event
        var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems, rangeMapIndex);
        CollectionChanged?.Invoke(this, args);
        indexMap.RemoveRange(rangeMapIndex, removedItems.Count);
        ++collectionVersion;
      }
    }

    private void MoveItems(NotifyCollectionChangedEventArgs e)
    {
      // With a comparer set, the view order does not depend on source positions, so a move only
      // remaps the stored source indices.
      if (ItemComparer != null) {
        var moveCount = e.OldItems.Count;
        for (var i = 0; i < indexMap.Count; ++i) {
          var sourceIndex = indexMap[i];
          // For example, moving one item from source 1 to 3 maps 1 to 3, 2 to 1 and 3 to 2, and
          // leaves 0 and 4 unchanged.
          if (sourceIndex >= e.OldStartingIndex && sourceIndex < e.OldStartingIndex + moveCount) {
            sourceIndex += e.NewStartingIndex - e.OldStartingIndex;
          }
          else {
            if (sourceIndex >= e.OldStartingIndex + moveCount) {
              sourceIndex -= moveCount;
            }
            if (sourceIndex >= e.NewStartingIndex) {
              sourceIndex += moveCount;
            }
          }
          indexMap[i] = sourceIndex;
        }
        ++collectionVersion;
        return;
      }
      // Without a comparer the view order follows the source, so a move is handled as a removal of
      // OldItems followed by an insertion of NewItems at their new index.
      RemoveItems(e);
      AddItems(e);
    }

    private void ReplaceItems(NotifyCollectionChangedEventArgs e)
    {
      // Replace args carry both the old and the new items, so the view removes the old ones and
      // inserts the new ones through the usual paths, with filtering and sorting applied.
      RemoveItems(e);
      AddItems(e);
    }

    private void ResetItems(NotifyCollectionChangedEventArgs e)
    {
      indexMap.Clear();
      ++collectionVersion;
      // The source's Reset is forwarded first. ChangeSource with a null old source then skips the
      // Remove and raises a single Add of everything now visible.
      CollectionChanged?.Invoke(this, e);
      ChangeSource(null, Source);
    }

    private void OnSourceClearing(object sender, EventArgs e)
    {
      // The map is emptied before the source is, so it never points at missing items. With
      // NotifyList as the source, the Reset that follows rebuilds the map from the now empty list.
      indexMap.Clear();
      ++collectionVersion;
      CollectionClearing?.Invoke(this, e);
    }


    // ICollection<T> implementation

    public T this[int index] {
      get {
        // This is a two-step lookup: the view index gives a source index through the map, and that
        // index is read from Source.
        var sourceIndex = indexMap[index];
        return Source[sourceIndex];
      }
      set { throw new NotSupportedException(); }
    }

    public int Count {
      get { return indexMap.Count; }
    }

    public bool IsReadOnly {
      get { return true; }
    }

    public void Add(T item)
    {
      throw new NotSupportedException();
    }

    public void Clear()
    {
      throw new NotSupportedException();
    }

    public bool Contains(T item)
    {
      // This searches the whole source and then applies the filter, without consulting the map.
      var i = Source?.Contains(item) ?? false;
      return i && !IsFiltered(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      // Items are copied in view order through the enumerator, so the array needs room for Count
      // items starting at arrayIndex.
      foreach (var item in this) {
        array[arrayIndex++] = item;
      }
    }

    public IEnumerator<T> GetEnumerator()
    {
      // The enumerator binds to the current Source and to the current version.
      return new NotifyListViewEnumerator(this, Source);
    }

    public int IndexOf(T item)
    {
      // Only the first matching source index is looked up. If that occurrence is hidden, the
      // result is -1 even when a later equal item is visible.
      var sourceIndex = Source?.IndexOf(item) ?? -1;
      if (sourceIndex == -1) {
        return -1;
      }
      return indexMap.IndexOf(sourceIndex);
    }

    public void Insert(int index, T item)
    {
      throw new NotSupportedException();
    }

    public bool Remove(T item)
    {
      throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
      throw new NotSupportedException();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    // Enumerator

    private class NotifyListViewEnumerator : DisposableObject, IEnumerator<T>
    {

      private NotifyListView<T> owner;
      private IList<T> source;
      private int version;
      private int currentIndex = -1;

      public NotifyListViewEnumerator(NotifyListView<T> owner, IList<T> source)
      {
        this.owner = owner;
        this.source = source;
        // This snapshots the owner's version, so any later incremental edit of the map makes
        // VerifyState fail.
        this.version = owner.collectionVersion;
      }

      private void VerifyState()
      {
        CheckDisposed();
        // VerifyState runs on every MoveNext and every Current read, so a change made during
        // iteration is caught at the next step.
        Guard.State.IsTrue(owner.collectionVersion == version, "version", "Collection was modified while being enumerated.");
      }

      public T Current {
        get {
          VerifyState();
          // This reads the captured source through the owner's live map. ChangeSource relies on
          // that to read the old items before it swaps the source.
          return source[owner.indexMap[currentIndex]];
        }
      }

      object IEnumerator.Current {
        get { return Current; }
      }

      protected override void OnDisposed()
      {
        owner = null;
        version = -1;
        currentIndex = -1;
        base.OnDisposed();
      }

      public bool MoveNext()
      {
        VerifyState();
        return owner.indexMap != null && ++currentIndex < owner.indexMap.Count;
      }

      public void Reset()
      {
        // Reset only rewinds the position. The captured version stays, so a view modified since
        // creation still fails.
        currentIndex = -1;
      }
    }

    // Events

    public event NotifyCollectionChangedEventHandler CollectionChanged;
    public event EventHandler<EventArgs> CollectionClearing;

  }

}
