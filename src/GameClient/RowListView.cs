/*
 * Lays items out in rows by grouping the source's entries into lists of ItemsPerRow and creating
 * one view per row. Each row view's DataContext is that row's list, not a single entry. The row
 * lists are kept in rowLists and reused across refreshes. Padding up to minimumItemViews counts
 * rows, not items, and OnViewRefreshed fires after a rebuild that had a source.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameClient
{
    public class RowListView: ListView
    {
        [SerializeField]
        int itemsPerRow = 3;
        public int ItemsPerRow
        {
            get
            {
                return itemsPerRow;
            }

            set
            {
                // Rebuilds only when the value actually changes.
                if(SetProperty(ref itemsPerRow, value))
                {
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Row lists are the bound data of row views, so teardown clears them but keeps them for
        /// reuse instead of replacing them.
        /// </summary>
        List<List<object>> rowLists = new List<List<object>>();

        public UnityEvent OnViewRefreshed = new UnityEvent();

        protected override void RemoveChildren()
        {
            base.RemoveChildren();
            foreach(List<object> list in rowLists)
            {
                list.Clear();
            }
        }

        protected override IEnumerator RefreshCoroutine()
        {
            RemoveChildren();

            if(ItemsSource != null)
            {
                int index = 0;
                if(nonItemViewsSortToTop)
                {
                    index = GetParentTransform().childCount;
                }
                int startIndex = index;

                int count = 0;
                int currentRow = 0;
                IEnumerator enumerator = ItemsSource.GetEnumerator();
                using (enumerator as IDisposable)
                {
                    while (enumerator.MoveNext())
                    {
                        object entry = enumerator.Current;
                        // For example, with 3 per row the entry at count 4 lands in row 1, column
                        // 1.
                        currentRow = count / ItemsPerRow;
                        int currentColumn = count % ItemsPerRow;

                        // Create row
                        if(rowLists.Count <= currentRow)
                        {
                            rowLists.Add(new List<object>(ItemsPerRow));
                        }

                        List<object> currentList = rowLists[currentRow];
                        // We are at the start of a new row, clear the previous row
                        if(currentColumn == 0)
                        {
                            // Ensures a reused row list starts empty before the row's first entry
                            // is added.
                            currentList.Clear();
                        }
                        
                        // Add the entry to the row
                        currentList.Add(entry);

                        // We've filled up a whole row, time to spawn and start the next one
                        if (currentColumn == (ItemsPerRow - 1))
                        {
                            // A row view is created only once the row's last column is filled. A
                            // partial final row is handled after the loop.
                            InsertChild(index++, currentList, Parent);

                            if(useCoroutines)
                            {
                                yield return null;
                            }
                        }

                        
                        count++;
                    }
                }

                // the last row isn't complete, so spawn the leftover parts
                if(count % ItemsPerRow != 0)
                {
                    // With 7 entries and 3 per row, count % 3 is 1, so the row holding the seventh
                    // entry gets its view here. currentRow still holds that row's index from the
                    // loop.
                    InsertChild(index++, rowLists[currentRow], Parent);

                    if(useCoroutines)
                    {
                        yield return null;
                    }
                }

                // Make sure we have the minimum number of rows
                currentRow = (count + ItemsPerRow - 1) / ItemsPerRow;
                // currentRow was rounded up to the number of rows already shown, so 7 entries give
                // 3. Empty rows are then added until minimumItemViews rows exist; with a minimum
                // of 5, rows 3 and 4 are added empty.
                while(currentRow < minimumItemViews)
                {
                    if(rowLists.Count <= currentRow)
                    {
                        rowLists.Add(new List<object>(ItemsPerRow));
                    }

                    InsertChild(index++, rowLists[currentRow], Parent);

                    if(useCoroutines)
                    {
                        yield return null;
                    }

                    currentRow++;
                }

                if(_noItemsNotification != null)
                {
                    if (nonItemViewsSortToTop)
                    {
                        _noItemsNotification.SetActive(index == startIndex);
                    }
                    else
                    {
                        _noItemsNotification.SetActive(index == 0);
                    }
                }

                // Fires after all rows are in place, including rows inserted on later frames when
                // coroutines are used. It does not fire when ItemsSource is null.
                OnViewRefreshed.Invoke();

            }
        }
    }
}
