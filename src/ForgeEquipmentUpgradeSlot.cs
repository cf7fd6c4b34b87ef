/*
 * Holds the ingredient placed in one upgrade slot and keeps Slotted in step with it. Every
 * Equipment assignment sets Slotted to whether the value is non-null, so views can bind to the
 * flag alone.
 */
using Turbine.ComponentModel;

public class ForgeEquipmentUpgradeSlot : NotificationObject
{
	public ForgeEquipmentUpgradeIngredientEntry Equipment
	{
		get
		{
			return this.equipment;
		}
		set
		{
			this.SetProperty<ForgeEquipmentUpgradeIngredientEntry>(ref this.equipment, value, "Equipment", null);
			this.Slotted = (this.Equipment != null);
		}
	}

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

	private ForgeEquipmentUpgradeIngredientEntry equipment;

	private bool slotted;
}
