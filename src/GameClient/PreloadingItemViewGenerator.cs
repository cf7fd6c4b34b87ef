/*
 * Supplies item views as instances of a single template drawn from a GameObject pool, and ignores
 * which item each view is for. Awake builds the pool and parents spare instances under
 * poolingParent. GetOrCreateItemView takes an instance and moves it under the requested parent,
 * and DisposeItemView moves it back under the holder and returns it to the pool. Update gives the
 * pool a short time slice each frame, and OnDestroy disposes the pool.
 */
using System;

using Turbine.Threading;
using UnityEngine;

namespace GameClient
{
    public class PreloadingItemViewGenerator: ItemViewGenerator
    {
        [SerializeField]
        private GameObject template;

        [SerializeField]
        private int preload;

        protected GameObjectPool itemPool;

        [Tooltip("The GameObject to use as a parent for the pooled items. If unset, a new Unused Items object will be created to use as a parent.")]
        [SerializeField]
        protected GameObject poolingParent;

        protected virtual void Awake()
        {
            // If there's no Pool Holder provided, create one ourslef and figure out where to put it
            if(poolingParent == null)
            {
                // The created holder is a child of this generator, so pooled instances sit under
                // it in the hierarchy.
                poolingParent = new GameObject();
                poolingParent.transform.SetParent(transform, false);
                poolingParent.name = "Unused Items";
            }

            // Set up the pool
            GameObjectPoolOptions options = GameObjectPoolOptions.WithActivation();

            options.PoolingParent = poolingParent;

            options.AllowCreateOnRequest = true;
            // The template seeds the pool, preload sets its minimum size, and the growth factor is
            // 1.5.
            options.InitialPoolEntries = (template != null) ? new GameObject[] { template } : null;
            options.MinPoolSize = preload;
            options.GrowthFactor = 1.5f;

            itemPool = new GameObjectPool(options);
        }

        private void OnDestroy()
        {
            itemPool.Dispose();
            itemPool = null;
        }

        public override void DisposeItemView(GameObject itemView)
        {
            // Reparenting first takes the view out of the list's parent, so a ListView that counts
            // children after disposal no longer sees it.
            itemView.transform.SetParent(poolingParent.transform, false);
            itemPool.ReturnObject(itemView);
        }

        public override GameObject GetOrCreateItemView(object item, GameObject parent = null)
        {
            GameObject obj = itemPool.RequestObject(template);

            if(null != parent)
            {
                obj.transform.SetParent(parent.transform, false);
            }

            // Our default implementation ignores the item. This is somewhat questionable.

            return obj;
        }

        /// <summary>
        /// This 5 ms budget is reset in every Update and then handed to the pool.
        /// </summary>
        private TimeConstraint timeConstraint = new TimeConstraint(TimeSpan.FromMilliseconds(5));

        public void Update()
        {
            timeConstraint.Reset();
            itemPool.Update(timeConstraint);
        }

        public override bool IsItemMatchForGameObject(object item, GameObject gameObjectInstance)
        {
            // A view matches only when it came from this generator's own pool and from its
            // template. The item itself is not checked.
            GameObjectPool pool = gameObjectInstance.GetComponent<PooledGameObject>().Pool;
            GameObject prefab = gameObjectInstance.GetComponent<PooledGameObject>().Prefab;

            if(pool == itemPool && prefab == template)
            {
                return true;
            }

            return false;
        }

        public override GameObject GetPrefabForItem(object item)
        {
            return template;
        }
    }
}
