/*
 * List controller that builds every view from viewPrefab under viewParent, estimates sizes from
 * the prefab, and binds an item by making it the DataContext of the view's Bindings component.
 * Returned views are deactivated and kept in pooledViews, and GetViewForIndex reactivates the
 * first pooled view before instantiating a new one.
 */
using System.Collections.Generic;
using Turbine.Unity.Bindings;
using UnityEngine;

namespace GameClient.UI
{
	public class SimpleScrollListController : GenericScrollListController<object>
	{
		public RectTransform viewPrefab;
		public Transform viewParent;

		private List<RectTransform> pooledViews = new List<RectTransform>();

		public override float GetEstimatedHeight(int index)
		{
			// sizeDelta equals the prefab's height only when its anchors coincide.
			return viewPrefab.sizeDelta.y;
		}

		public override float GetEstimatedWidth(int index)
		{
			return viewPrefab.sizeDelta.x;
		}

		public override RectTransform GetViewForIndex(int index)
		{
			if(pooledViews.Count > 0)
			{
				RectTransform pooledT = pooledViews[0];
				pooledViews.RemoveAt(0);
				pooledT.gameObject.SetActive(true);
				return pooledT;
			}
			RectTransform newT = Instantiate(viewPrefab, viewParent);
			newT.gameObject.SetActive(true);
			return newT;
		}

		public override bool IsViewValidForIndex(RectTransform rectTransform, int index)
		{
			// Any view is accepted for any index, since every view comes from the same prefab.
			return true;
		}

		public override void ReturnView(RectTransform rectTransform)
		{
			pooledViews.Add(rectTransform);
			rectTransform.gameObject.SetActive(false);
		}

		public override void UpdateViewWithModel(RectTransform rectTransform, int index)
		{
			Bindings bindings = rectTransform.gameObject.GetOrAddComponent<Bindings>();
			object obj = ItemList[index];
			bindings.DataContext = obj;
		}
	}
}
