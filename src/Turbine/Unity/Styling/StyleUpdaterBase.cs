/*
 * Base for style updaters. Refresh queues GameObjects for restyling, skipping any whose object or
 * ancestor is already queued, and signals the subclass through OnRefreshRequested. The subclass
 * drains the queue with HasGameObjectsToProcess and GetNextObject and calls UpdateStyles.
 * UpdateStyles fills one reused list with the sheets inherited from ancestors, then walks the
 * subtree depth-first. Each enabled StyleSheets component's loaded sheets are pushed while its
 * subtree is visited and popped afterwards, and each Styles component gets the current list.
 * Because that list and the queue belong to the instance, UpdateStyles calls must not overlap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>Provides a basic implementation for processing objects with StyleSheets.</summary>
    public abstract class StyleUpdaterBase : IStyleUpdater
    {
        #region Processing work

        protected abstract void OnRefreshRequested();

        protected bool HasGameObjectsToProcess
        {
            get { return gameObjectsToProcessQueue.Count > 0; }
        }

        /// <summary>
        /// The walk climbs from the object to the root and succeeds if the object or any ancestor
        /// is in the lookup set. Null returns false.
        /// </summary>
        public virtual bool IsScheduledForRefresh(GameObject gameObject)
        {
            var go = gameObject;

            while (go != null && !gameObjectsToProcessLookup.Contains(go))
            {
                go = go.transform.parent?.gameObject;
            }

            return go != null;
        }

        public virtual void Refresh(GameObject gameObject)
        {
            // An object already covered by itself or an ancestor is not queued again and raises no
            // request. Queuing a parent after its child leaves both queued.
            if (IsScheduledForRefresh(gameObject))
            {
                return;
            }

            gameObjectsToProcessQueue.Enqueue(gameObject);
            gameObjectsToProcessLookup.Add(gameObject);

            OnRefreshRequested();
        }

		/// <summary>
		/// Queue.Dequeue throws when the queue is empty, so check HasGameObjectsToProcess first.
		/// </summary>
		protected GameObject GetNextObject()
        {
            GameObject gameObject = gameObjectsToProcessQueue.Dequeue();
            gameObjectsToProcessLookup.Remove(gameObject);
            return gameObject;
        }

        /* We store all the objects to refresh by GameObject instead of IComponent because
         * Unity's MonoBehaviours are actually IComponents,
         * and thus we can avoid calling GetComponents<T> which is an expensive operation.
         */

        readonly HashSet<GameObject> gameObjectsToProcessLookup = new HashSet<GameObject>();

		readonly Queue<GameObject> gameObjectsToProcessQueue = new Queue<GameObject>();

        #endregion

        #region StyleSheets calculation

        protected void UpdateStyles(GameObject gameObject, object context)
        {
            // A root object has no ancestors, so it starts with an empty list. Otherwise the
            // helper clears the list and refills it with the sheets of the parent and its
            // ancestors, outermost first.
            if (gameObject.transform.parent == null)
            {
                styleSheets.Clear();
            }
            else
            {
                UnityStylingHierarchyUtils.GetStyleSheetInfos(gameObject.transform.parent.gameObject, styleSheets, context);
            }

            UpdateStyles(gameObject, styleSheets, context);
        }

		private void UpdateStyles(GameObject gameObject, IList<StyleSheetHierarchyInfo> styleSheets, object context)
        {
            IComponentLookup lookup = context as IComponentLookup ?? ComponentLookup.Instance;

            // Remove from processed list
            gameObjectsToProcessLookup.Remove(gameObject);

            var styleSheetAdded = false;
            // The starting size is remembered so the sheets added here can be popped after the
            // children are done.
            var styleSheetsCount = styleSheets.Count;

            var styleSheetsComponent = lookup.GetComponent<StyleSheets>(gameObject);

            if (styleSheetsComponent != null)
            {
                // A disabled StyleSheets component contributes nothing and triggers no truncation.
                styleSheetAdded = styleSheetsComponent.IsEnabled;

                if (styleSheetsComponent.IsEnabled)
                {
                    for (int i = 0; i < styleSheetsComponent.LoadedStyleSheets.Count; ++i)
                    {
                        var styleSheet = styleSheetsComponent.LoadedStyleSheets[i];
                        // Null entries in LoadedStyleSheets are skipped.
                        if(styleSheet != null)
                        {
                            styleSheets.Add(new StyleSheetHierarchyInfo(gameObject, styleSheet));
                        }
                    }
                }
            }

            var styles = lookup.GetComponent<Styles>(gameObject);
            if (styles != null)
            {
                // Styles sees the inherited sheets followed by this object's own sheets, in load
                // order.
                styles.UpdateStyles(styleSheets, context);
            }

            // Recursively update for all children in the hierarchy
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                // Children inherit this object's sheets through the shared list. Recursion depth
                // equals hierarchy depth.
                UpdateStyles(gameObject.transform.GetChild(i).gameObject, styleSheets, context);
            }

            // If we added a style sheet for this object, then restore the collection to its original size.
            if(styleSheetAdded)
            {
                // For example, with 3 inherited entries and 2 added here the list holds 5 during
                // the children, and is cut back to 3 here.
                while(styleSheets.Count > styleSheetsCount)
                {
                    styleSheets.RemoveAt(styleSheets.Count - 1);
                }
            }
        }

        /// <summary>
        /// One buffer with an initial capacity of 10 is reused across updates instead of allocating
        /// a list per call.
        /// </summary>
        readonly IList<StyleSheetHierarchyInfo> styleSheets = new List<StyleSheetHierarchyInfo>(10);

        #endregion

        #region Callbacks

        /// <summary>
        /// A no-op hook for subclasses.
        /// </summary>
        public virtual void OnStylesUpdated(GameObject gameObject)
        {
        }

        #endregion

        #region Configuration properties

        public System.TimeSpan MaxProcessingTime { get; set; } = System.TimeSpan.MaxValue;

        #endregion
    }
}
