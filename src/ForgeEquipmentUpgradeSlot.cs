using Turbine.ComponentModel;

// Token: 0x020001FA RID: 506
public class ForgeEquipmentUpgradeSlot : NotificationObject
{
	// Token: 0x700035D RID: 861
	// (get) Token: 0x060012A6 RID: 4774 RVA: 0x0006CA72 File Offset: 0x0006AC72
	// (set) Token: 0x060012A7 RID: 4775 RVA: 0x0006CA7A File Offset: 0x0006AC7A
	public ForgeEquipmentUpgradeIngredientEntry Equipment
	{
		get
		{
			return this.equipment;
		}
		set
		{
			this.SetProperty<ForgeEquipmentUpgradeIngredientEntry>(ref this.equipment, value, "Equipment", null);
			// Slotted always mirrors whether Equipment is set, so a binding can use the bool
			// alone.
			this.Slotted = (this.Equipment != null);
		}
	}

	// Token: 0x1700035E RID: 862
	// (get) Token: 0x060012A8 RID: 4776 RVA: 0x0006CAA1 File Offset: 0x0006ACA1
	// (set) Token: 0x060012A9 RID: 4777 RVA: 0x0006CAA9 File Offset: 0x0006ACA9
	public bool Slotted
	{
		get
		{
			return this.slotted;
		}
		set
		{
			this.SetProperty<bool>(ref this.slotted, value, "Slotted", null);
		}
	}

	// Token: 0x04000D75 RID: 3445
	private ForgeEquipmentUpgradeIngredientEntry equipment;

	// Token: 0x04000D76 RID: 3446
	private bool slotted;
}
