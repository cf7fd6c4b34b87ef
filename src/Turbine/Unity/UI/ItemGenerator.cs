/*
 * Builds one child GameObject under this object for each element of ItemsSource, keeping children
 * in the same order as the source. Each child is cloned from a template picked per item, with
 * TemplateSelector tried first and Template second. When neither gives a template, a bare
 * GameObject with a Text component is used. Changing Template, TemplateSelector or ItemsSource
 * rebuilds every child through Refresh. When the source raises collection-change events, those
 * events become targeted destroys and inserts at matching sibling indices. Nothing is built or
 * destroyed outside play mode.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.UI;

namespace Turbine.Unity.UI
{
    [AddComponentMenu("Turbine/UI/Item Generator")]
    public class ItemGenerator : NotificationMonoBehaviour
    {
        #region Template

        /// <summary>
        /// Fallback template, used when no selector is set or the selector returns null. Assigning
        /// this field directly skips the rebuild that the property setter requests.
        /// </summary>
        public GameObject template;

        public GameObject Template
        {
            get { return template; }
            set { SetProperty(ref template, value, "Template", OnTemplateChanged); }
        }

        private void OnTemplateChanged(GameObject oldValue, GameObject newValue)
        {
            Refresh();
        }

        #endregion

        #region TemplateSelector

        /// <summary>
        /// Consulted for each item before Template is used; it may be left null.
        /// </summary>
        public ITemplateSelector templateSelector;

        public ITemplateSelector TemplateSelector
        {
            get { return templateSelector; }
            set { SetProperty(ref templateSelector, value, "TemplateSelector", OnTemplateSelectorChanged); }
        }

        private void OnTemplateSelectorChanged(ITemplateSelector oldValue, ITemplateSelector newValue)
        {
            Refresh();
        }

        #endregion

        #region ItemsSource

        private IEnumerable itemsSource;

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { SetProperty(ref itemsSource, value, "ItemsSource", OnItemsSourceChanged); }
        }

        /// <summary>
        /// Outside play mode nothing is subscribed or rebuilt. The handler is moved from the old
        /// collection to the new one, so only the current source drives incremental updates.
        /// </summary>
        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!Application.isPlaying)
                return;

            INotifyCollectionChanged oldObservable = oldValue as INotifyCollectionChanged;
            if (oldObservable != null)
                oldObservable.CollectionChanged -= OnItemsSourceCollectionChanged;

            INotifyCollectionChanged newObservable = newValue as INotifyCollectionChanged;
            if (newObservable != null)
                newObservable.CollectionChanged += OnItemsSourceCollectionChanged;

            Refresh();
        }

        /// <summary>
        /// Relies on child i showing item i. Remove, Replace and Move first destroy the old index
        /// range. Add, Replace and Move then insert the new items starting at NewStartingIndex.
        /// </summary>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Transform mainTransform = gameObject.transform;

            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Move)
            {
                // Counts down so the highest index goes first. For example, OldStartingIndex 2
                // with 3 old items destroys children 4, 3 and 2.
                Int32 count = e.OldItems.Count;
                while (count-- > 0)
                    Destroy(mainTransform.GetChild(e.OldStartingIndex + count).gameObject);
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Move)
            {
                for (Int32 i = 0; i < e.NewItems.Count; i++)
                    InsertChild(e.NewStartingIndex + i, e.NewItems[i]);
            }

            // Reset clears every child, and nothing is re-added here.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                RemoveChildren();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds from scratch: all children are cleared, then each item is inserted at index 0,
        /// 1, 2 and so on, in enumeration order.
        /// </summary>
        public void Refresh()
        {
            if (!Application.isPlaying)
                return;

            RemoveChildren();

            if (ItemsSource != null)
            {
                Int32 index = 0;
                foreach (object item in ItemsSource)
                    InsertChild(index++, item);
            }
        }

        private void RemoveChildren()
        {
            if (!Application.isPlaying)
                return;

            Transform mainTransform = gameObject.transform;
            for (Int32 i = mainTransform.childCount - 1; i >= 0; --i)
                Destroy(mainTransform.GetChild(i).gameObject);
        }

        private void InsertChild(Int32 index, object item)
        {
            if (!Application.isPlaying)
                return;

            GameObject template = SelectTemplate(item);
            // Without a template, an empty GameObject gets a Text component, whose required
            // components supply the RectTransform read below.
            GameObject instance = template != null ? Instantiate(template) : new GameObject();
            if (template == null)
                instance.AddComponent<UnityEngine.UI.Text>();

            // Each child gets its own Bindings component, with the source item as its DataContext.
            global::Turbine.Unity.Bindings.Bindings childBindings = instance.AddComponent<global::Turbine.Unity.Bindings.Bindings>();
            childBindings.DataContext = item;

            // SetParent keeps the world transform by default, so local scale and position are
            // reset below to fit under the parent.
            instance.transform.SetParent(gameObject.transform);
            instance.transform.SetSiblingIndex(index);

            RectTransform instanceTransform = instance.GetComponent<RectTransform>();
            instanceTransform.localScale = Vector3.one;
            instanceTransform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Returns the selector's choice when it is non-null, otherwise Template. The result may
        /// still be null, and InsertChild handles that case with a fallback object.
        /// </summary>
        private GameObject SelectTemplate(object item)
        {
            GameObject template = null;

            if (TemplateSelector != null)
                template = TemplateSelector.SelectTemplate(item, this);

            if (template == null)
                template = Template;

            return template;
        }

        #endregion
    }
}
