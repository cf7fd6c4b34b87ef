/*
 * Passes an optional equipment slot, given to Initialize, on to the serialized
 * ForgeEquipmentManager when the panel is enabled. The slot is kept only when the manager
 * reference is set.
 */
using GameClient;
using GameShared;
using UnityEngine;

public class ForgePanel : PanelView, IInitializable
{
	public void Initialize(object arg, object panelType)
	{
		if (arg != null && this.EquipmentManager != null)
		{
			this.focusSlot = (EquipmentSlot)arg;
		}
	}

	private void OnEnable()
	{
		if (this.focusSlot != null && this.EquipmentManager != null)
		{
			this.EquipmentManager.FocusEquipmentSlot = this.focusSlot;
		}
	}

	[SerializeField]
	private ForgeEquipmentManager EquipmentManager;

	private EquipmentSlot focusSlot;
}
