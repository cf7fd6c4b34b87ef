/*
 * Pooled scroll list of army builder troops that uses one prefab and one fixed estimated size for
 * every row. Each row is bound by setting its Bindings component's DataContext to the item at its
 * index. The empty-list placeholder is refreshed on enable, on every insertion or removal, and on
 * each newly assigned list.
 */
using GameClient;
using GameClient.UI;
using Turbine.Unity.Bindings;
using UnityEngine;

public class TroopScrollListController : PoolingScrollListController<ArmyBuilderTroopData>
{
	public GameObject itemPrefab;
	public GameObject emptyListObject;
	public Vector2 estimatedSize;

	protected override void OnEnable()
	{
		base.OnEnable();
		UpdateEmptyListObject();
	}

	private void UpdateEmptyListObject()
	{
		if (emptyListObject != null)
		{
			emptyListObject.SetActive(ItemList == null || ItemList.Count == 0);
		}
	}

	public override float GetEstimatedHeight(int index)
	{
		// Every row reports the same size, so estimatedSize must match the prefab.
		return estimatedSize.y;
	}

	public override float GetEstimatedWidth(int index)
	{
		return estimatedSize.x;
	}

	public override GameObject GetPrefabForIndex(int index)
	{
		return itemPrefab;
	}

	public override void UpdateViewWithModel(RectTransform rectTransform, int index)
	{
		// A pooled row gets Bindings on first use; reused rows keep theirs and only receive a new
		// DataContext.
		var bindings = rectTransform.gameObject.GetOrAddComponent<Bindings>();
		bindings.DataContext = ItemList[index];
	}

	protected override void IndexAdded(int oldStartingIndex)
	{
		base.IndexAdded(oldStartingIndex);
		UpdateEmptyListObject();
	}

	protected override void IndexRemoved(int newStartingIndex)
	{
		base.IndexRemoved(newStartingIndex);
		UpdateEmptyListObject();
	}

	protected override void AssignedNewList()
	{
		base.AssignedNewList();
		UpdateEmptyListObject();
	}
}
