/*
 * Keeps a snapping scroll rect and a CurrentSlot index in step over TroopList. Setting the slot or
 * the list animates the scroll rect over half a second. A page change in the scroll rect sets the
 * slot. Pages run in the opposite order to slots.
 */
using System.Collections.Generic;
using Turbine;
using Turbine.Unity;
using GameClient;
using GameShared;
using GameShared.Combat;
using UnityEngine;
using UnityEngine.Assertions;
using Turbine.ComponentModel;
using UnityEngine.UI;
using Turbine.Unity.Bindings;
using Turbine.Unity.Styling;
using Assets.Scripts.UI.Troop;

public class TroopTrainingScrollManager : NotificationMonoBehaviour
{
	public SnapScrollRect snapScrollRect;

	private int currentSlot = default(int);
	public int CurrentSlot {
		get { return currentSlot; }
		set {
			SetProperty(ref currentSlot, value);
			SetScrollRectPosition();
		}
	}

	private List<TroopTrainingEntry> troopList;
	public List<TroopTrainingEntry> TroopList {
		get { return troopList; }
		set {
			SetProperty(ref troopList, value);
			SetScrollRectPosition();
		}
	}

	void SetScrollRectPosition() {
		if (null != snapScrollRect && TroopList != null) {
			// Example: with 5 troops, slot 0 maps to page 4 and slot 4 maps to page 0.
			snapScrollRect.AnimateToPosition (troopList.Count - CurrentSlot - 1, 0.5f);
		}
	}

	void Awake()
	{
		// This replaces any inspector-assigned snapScrollRect with the one on this GameObject,
		// which must exist.
		snapScrollRect = GetComponent<SnapScrollRect> ();
		snapScrollRect.onPageChange.AddListener (UpdateSlot);
	}

	protected override void OnDestroy ()
	{
		snapScrollRect.onPageChange.RemoveListener (UpdateSlot);
	}

	protected void UpdateSlot(Vector2 pageVector)
	{
		if (TroopList == null)
			return;

		// This reverses the mapping in SetScrollRectPosition. Setting CurrentSlot here also
		// animates the scroll rect toward the page it is already on.
		CurrentSlot = (troopList.Count - ((int)pageVector.y) - 1);
	}
}
