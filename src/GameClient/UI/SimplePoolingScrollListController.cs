/*
 * Pooling list controller for untyped items that uses one prefab and one fixed estimated size for
 * every index. Each view is filled by setting the item as the DataContext of the view's Bindings
 * component, which is added when absent.
 */
using UnityEngine;
using Turbine.Unity.Bindings;

namespace GameClient.UI
{
	public class SimplePoolingScrollListController : PoolingScrollListController<object>
	{
		public GameObject itemPrefab;
		public Vector2 estimatedSize;

		public override float GetEstimatedHeight(int index)
		{
			return estimatedSize.y;
		}

		public override float GetEstimatedWidth(int index)
		{
			return estimatedSize.x;
		}

		public override GameObject GetPrefabForIndex(int index)
		{
			return this.itemPrefab;
		}

		public override void UpdateViewWithModel(RectTransform rectTransform, int index)
		{
			Bindings bindings = rectTransform.gameObject.GetOrAddComponent<Bindings>();
			bindings.DataContext = ItemList[index];
		}
	}
}
