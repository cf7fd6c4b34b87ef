/*
 * Typed base for item view sources backed by a NotifyList. It reports the list's count and turns
 * the list's change notices into the base class's index and reset events.
 */
using System;
using System.Collections.Generic;
using Turbine.Collections;

namespace GameClient.UI
{
    public abstract class GenericScrollListItemViewSource<T>: ScrollListItemViewSource
    {
        private NotifyList<T> itemsSource;
        protected GenericScrollListItemViewSource()
        {
        }
        public NotifyList<T> ItemsSource
        {
            get
            {
                return this.itemsSource;
            }
        }

        /// <summary>
        /// Raises the same event that a collection reset raises.
        /// </summary>
        protected virtual void OnItemSourceChanged()
        {
            this.OnAssignedNewSourceList.Invoke();
        }

        /// <summary>
        /// An unassigned source counts as empty, so callers see zero items.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if(ItemsSource == null)
                {
                    return 0;
                }
                return this.ItemsSource.Count;
            }
        }

        /// <summary>
        /// A change touching more than one item is dropped without any event. A single add or
        /// remove passes its index on, a reset raises OnAssignedNewSourceList, and a replace or
        /// move only logs an error.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if((e.NewItems != null && e.NewItems.Count > 1) || (e.OldItems != null && e.OldItems.Count > 1))
            {
                return;
            }

            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                this.OnIndexAdded.Invoke(e.NewStartingIndex);
            }
            else if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                this.OnIndexRemoved.Invoke(e.OldStartingIndex);
            }
            else if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                this.OnAssignedNewSourceList.Invoke();
            }
            else
            {
                //   We don't yet support replace or move.
                UnityEngine.Debug.LogError("Unsupported NotifyCollectionChangedEventArgs");
                return;
            }
        }
    }
}
