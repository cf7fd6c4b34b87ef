/*
 * Builds one child view per entry of an enumerable source and keeps the views in step with that
 * source. Setting ItemsSource or the generator, a collection change notice, or enabling the
 * component leads to Refresh. Refresh tears down the previous views and rebuilds them in a
 * coroutine. Views come from the item view generator and go back to it, and itemViewList tracks
 * them between those two steps. Each view gets a Bindings component whose DataContext is its
 * entry. Refresh runs only in play mode and is deferred while the component is disabled or
 * inactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using Turbine;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using Turbine.Unity.Bindings;

using UnityEngine;

using IndexedEnumerable = System.Linq.IOrderedEnumerable<System.Tuple<object, int>>;

namespace GameClient
{
    public class ListView: Turbine.Unity.NotificationMonoBehaviour
    {
        [SerializeField]
        protected ItemViewGenerator _itemViewGenerator;

        [SerializeField]
        protected int minimumItemViews;

        [SerializeField]
        protected bool nonItemViewsSortToTop;
        /// <summary>
        /// When this is set at runtime, the getter below uses it in preference to the serialized
        /// generator.
        /// </summary>
        public IItemViewGenerator itemViewGenerator;
        public IItemViewGenerator ItemViewGenerator
        {
            get
            {
                if(itemViewGenerator != null)
                {
                    return itemViewGenerator;
                }

                return _itemViewGenerator;
            }

            set
            {
                SetProperty(ref itemViewGenerator, value, onValueChanged: this.OnItemViewGeneratorChanged);
            }
        }
        /// <summary>
        /// A different generator may produce different views, so the whole list is rebuilt.
        /// </summary>
        protected void OnItemViewGeneratorChanged(IItemViewGenerator oldValue, IItemViewGenerator newValue)
        {
            this.Refresh();
        }

        protected IEnumerable itemsSource;
        public IEnumerable ItemsSource
        {
            get
            {
                return itemsSource;
            }

            set
            {
                SetProperty(ref itemsSource, value, onValueChanged: this.OnItemsSourceChanged);
            }
        }
        /// <summary>
        /// Moves the change subscription from the old source to the new one, so only the current
        /// source can trigger refreshes. A source that raises no change notices is still shown, but
        /// it is only rebuilt on explicit refreshes. In edit mode nothing is subscribed.
        /// </summary>
        protected void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if(!Application.isPlaying)
            {
                return;
            }

            INotifyCollectionChanged oldChanged = oldValue as INotifyCollectionChanged;
            if(oldChanged != null)
            {
                oldChanged.CollectionChanged -= this.OnItemsSourceCollectionChanged;
            }

            INotifyCollectionChanged newChanged = newValue as INotifyCollectionChanged;
            if(newChanged != null)
            {
                newChanged.CollectionChanged += this.OnItemsSourceCollectionChanged;
            }

            this.Refresh();
        }
        /// <summary>
        /// The rebuild is queued on the scheduler instead of running inside the event handler.
        /// Every change, including a single add, rebuilds all views.
        /// </summary>
        protected virtual void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IUnityTaskScheduler taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            taskScheduler.QueueTask(() =>
            {
                this.Refresh();
            });
        }

        #region container setup

        [Tooltip("Sets the sibling index to match the list item index")]
        [SerializeField]
        protected bool maintainSiblingIndex = true;

        [Tooltip("The GameObject that you want to appear when the List View is empty (optional)")]
        [SerializeField]
        protected GameObject _noItemsNotification;

        [Tooltip("If UseCoroutines is true the list will load child views over multiple frames using a coroutine")]
        [SerializeField]
        protected bool useCoroutines;

        [Tooltip("If specified, the generated list items will be parented to this gameobject")]
        [SerializeField]
        protected GameObject Parent;
        #endregion
        protected List<GameObject> itemViewList = new List<GameObject>();
        #region Refreshing the Layout

        [SerializeField]
        protected bool refreshOnEnable = true;

        /// <summary>
        /// Set when a refresh is requested while the component is disabled or inactive. OnEnable
        /// consumes it even when refreshOnEnable is false.
        /// </summary>
        private bool needsRefresh;

        private void OnEnable()
        {
            if(refreshOnEnable || needsRefresh)
            {
                needsRefresh = false;
                Refresh();
            }
        }

        public virtual void Refresh()
        {
            if(!Application.isPlaying)
            {
                return;
            }

            if(enabled && gameObject.activeInHierarchy)
            {
                // Stops any rebuild that is still running, so an older coroutine cannot keep
                // inserting views alongside the new one.
                StopAllCoroutines();
                StartCoroutine(RefreshCoroutine());
            }
            else
            {
                // Defer the refresh until enabled
                needsRefresh = true;
            }
        }

        protected virtual IEnumerator RefreshCoroutine()
        {
            RemoveChildren();

            if(ItemsSource == null)
            {
                yield break;
            }

            // With nonItemViewsSortToTop, item views go after whatever children remain under the
            // parent once the old views are disposed. For example, with two header children the
            // first item goes to sibling index 2.
            int index = 0;
            if(nonItemViewsSortToTop)
            {
                index = GetParentTransform().childCount;
            }

            int startIndex = index;
            int count = 0;
            IEnumerator enumerator = ItemsSource.GetEnumerator();
            using(enumerator as IDisposable)
            {
                while(enumerator.MoveNext())
                {
                    object entry = enumerator.Current;
                    InsertChild(index++, entry, Parent);

                    if(useCoroutines)
                    {
                        // Inserts one view per frame, spreading the cost of a long list over
                        // several frames.
                        yield return null;
                    }

                    count++;
                }
            }

            // Pads the list with views bound to null until there are minimumItemViews views. With
            // one entry and a minimum of 3, two padding views follow the entry.
            while(count < minimumItemViews)
            {
                InsertChild(index++, null, Parent);

                if(useCoroutines)
                {
                    yield return null;
                }

                count++;
            }

            // Padding views also advance index. The notification therefore shows only when the
            // source is empty and minimumItemViews is zero or less.
            if(_noItemsNotification != null)
            {
                if(nonItemViewsSortToTop)
                {
                    // If index still equals its starting value, no view was inserted after the
                    // non-item children, so the list is empty.
                    _noItemsNotification.SetActive(index == startIndex);
                }
                else
                {
                    _noItemsNotification.SetActive(index == 0);
                }
            }
        }

        #endregion

        protected virtual void RemoveChildren()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // Every view built by the last refresh is handed back to the generator, which decides
            // what becomes of it.
            for(int i = 0; i < itemViewList.Count; i++)
            {
                GameObject child = itemViewList[i];
                ItemViewGenerator.DisposeItemView(child);
            }
            itemViewList.Clear();
        }

        protected Transform GetParentTransform()
        {
            // InsertChild falls back to this GameObject when no Parent is set, so sibling counting
            // and insertion use the same parent.
            return (Parent == null) ? transform : Parent.transform;
        }

        protected void InsertChild(int index, object item, GameObject parent)
        {
            if(!Application.isPlaying)
            {
                return;
            }

            if(parent == null)
            {
                parent = gameObject;
            }

            // For padding views, item is null here.
            GameObject child = ItemViewGenerator.GetOrCreateItemView(item, parent);

            if(child == null)
            {
                // A null view is neither tracked nor bound, but the caller's index has still
                // advanced.
                return;
            }

            // If the item is listview aware, pass it a reference to this listview
            IListViewItem listViewItem = item as IListViewItem;
            if(listViewItem != null)
            {
                listViewItem.ParentListView = this;
            }

            itemViewList.Add(child);
            SetUpSpawnedChild(child, item);

            if(maintainSiblingIndex)
            {
                // Places the view at the index the refresh loop computed, so sibling order follows
                // source order.
                child.transform.SetSiblingIndex(index);
            }
        }

        protected virtual void SetUpSpawnedChild(GameObject child, object item)
        {
            Bindings bindings = child.GetOrAddComponent<Bindings>();
            // Overwrites any earlier binding, so a reused view shows its new entry.
            bindings.DataContext = item;
        }
    }
}
