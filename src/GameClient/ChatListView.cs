/*
 * Shows a chat log as a list that keeps itself scrolled to its newest entry. While the object is
 * active, collection changes are queued on the Unity task scheduler. Adds append only the new item
 * views; any other change rebuilds the whole list through the base Refresh, which runs
 * RefreshCoroutine. Both paths then reset the scroll position to the bottom. OnEnable rebuilds the
 * list, so changes missed while inactive are picked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using GameShared;
using Turbine;
using Turbine.Threading.Tasks;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace GameClient
{
    public class ChatListView : ListView
    {
        [SerializeField]
        private ScrollRect ScrollView;

        /// <summary>
        /// Only the first rebuild spreads child creation over frames; later rebuilds create every
        /// view within one frame.
        /// </summary>
        private bool firstRun = true;

        protected override void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes made while inactive are dropped here, because OnEnable does a full Refresh
            // instead.
            if (!this.gameObject.activeInHierarchy)
                return;

            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                //Optimized add
                scheduler.QueueTask(() => Add(e));
            }
            else
            {
                scheduler.QueueTask(() => Refresh());
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            if (ScrollView != null)
            {
                // On a ScrollRect, zero is the bottom-left end, so the newest messages are in
                // view.
                ScrollView.normalizedPosition = Vector2.zero;
            }
        }

        protected override IEnumerator RefreshCoroutine()
        {
            this.RemoveChildren();

            if (this.ItemsSource == null)
                yield break;

            // Spawn in child views for each item in our source
            int currentItemIndex = 0;
            if (nonItemViewsSortToTop)
            {
                // Item views start after the children the parent still holds once RemoveChildren
                // has run.
                currentItemIndex = GetParentTransform().childCount;
            }

            int numGeneratedChildren = 0;
            foreach (object rowEntry in this.ItemsSource)
            {
                this.InsertChild(currentItemIndex++, rowEntry, this.Parent);

                if (this.useCoroutines && firstRun)
                {
                    yield return null;
                }

                ++numGeneratedChildren;
            }
            // Pads with null-item views up to minimumItemViews. With an empty source and a minimum
            // of 3, three placeholders are made and the no-items notification stays hidden.
            while (numGeneratedChildren < this.minimumItemViews)
            {
                this.InsertChild(currentItemIndex++, null, this.Parent);

                if (this.useCoroutines && firstRun)
                {
                    yield return null;
                }

                ++numGeneratedChildren;
            }

            firstRun = false;

            // Show the no item notification in the case of no items.
            if (this._noItemsNotification != null)
            {
                if (nonItemViewsSortToTop)
                {
                    _noItemsNotification.SetActive(numGeneratedChildren == 0);
                }
                else
                {
                    _noItemsNotification.SetActive(currentItemIndex == 0);
                }
            }
        }

        private void OnEnable()
        {
            if (ItemsSource != null)
            {
                Refresh();
            }
        }

        public void Add(NotifyCollectionChangedEventArgs items)
        {
            // Outside play mode nothing is added.
            if (!Application.isPlaying)
                return;

            // New views go after every existing child of this transform, in the order NewItems
            // lists them.
            int currentChildCount = this.transform.childCount;
            foreach (var item in items.NewItems)
            {
                this.InsertChild(currentChildCount++, item, this.Parent);
            }

            if (ScrollView != null)
            {
                ScrollView.normalizedPosition = Vector2.zero;
            }
        }
    }
}
