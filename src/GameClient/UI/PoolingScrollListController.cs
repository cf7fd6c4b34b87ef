/*
 * Scroll list controller that draws its item views from a single GameObject pool, with subclasses
 * choosing the prefab for each index. A view is requested by that prefab, checked against it
 * before reuse, and handed back to the pool when released.
 */
using UnityEngine;

namespace GameClient.UI
{
    public abstract class PoolingScrollListController<T>: GenericScrollListController<T>
    {
        [SerializeField]
        Transform itemParent;

        GameObjectPool pool;

        public abstract GameObject GetPrefabForIndex(int index);

        [SerializeField]
        private int MaxPoolSize = 60;

        GameObjectPool Pool
        {
            get
            {
                // The pool is built on first use, under itemParent and with MaxPoolSize as it is
                // at that moment.
                if(pool == null)
                {
                    GameObjectPoolOptions options = new GameObjectPoolOptions(itemParent, true, false, MaxPoolSize, true);

                    pool = new GameObjectPool(options);
                }

                return pool;
            }
        }

        public override RectTransform GetViewForIndex(int index)
        {
            GameObject prefab = GetPrefabForIndex(index);

            GameObject gameObject = Pool.RequestObject(prefab);

            return gameObject.GetComponent<RectTransform>();
        }

        public override bool IsViewValidForIndex(RectTransform rectTransform, int index)
        {
            GameObject prefab = GetPrefabForIndex(index);
            GameObject poolPrefab = Pool.GetPrefabForObject(rectTransform.gameObject);

            // A view is reused for an index only if it was made from the same prefab that the
            // index now needs.
            if(prefab == poolPrefab)
            {
                return true;
            }

            return false;
        }

        public override void ReturnView(RectTransform rectTransform)
        {
            Pool.ReturnObject(rectTransform.gameObject);
        }
    }
}
