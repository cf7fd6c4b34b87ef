using GameClient;
using GameShared;
using UnityEngine;

// Token: 0x020001FC RID: 508
public class ForgePanel : PanelView, IInitializable
{
	// Token: 0x060012B2 RID: 4786 RVA: 0x0006CB73 File Offset: 0x0006AD73
	public void Initialize(object arg, object panelType)
	{
		if (arg != null && this.EquipmentManager != null)
		{
			// The slot is stored only when the serialized manager is assigned; the cast throws if
			// arg is not an EquipmentSlot.
			this.focusSlot = (EquipmentSlot)arg;
		}
	}

	// Token: 0x060012B3 RID: 4787 RVA: 0x0006CB8E File Offset: 0x0006AD8E
	private void OnEnable()
	{
		if (this.focusSlot != null && this.EquipmentManager != null)
		{
			// Applied on enable, so it overrides any fallback focus the manager chose for itself.
			this.EquipmentManager.FocusEquipmentSlot = this.focusSlot;
		}
	}

	// Token: 0x04000D7A RID: 3450
	[SerializeField]
	private ForgeEquipmentManager EquipmentManager;

	// Token: 0x04000D7B RID: 3451
	private EquipmentSlot focusSlot;
}
