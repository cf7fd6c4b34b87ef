/*
 * Wraps one unequipped piece of equipment offered on the upgrade screen, with a running count of
 * copies still free to slot. Its select command hands the entry back to the owning
 * ForgeEquipmentUpgrade, which puts it in the current slot and lowers Count.
 */
using GameClient;
using Turbine.ComponentModel;

public class ForgeEquipmentUpgradeIngredientEntry : NotificationObject
{
	public ForgeEquipmentUpgradeIngredientEntry(EquipmentModelEntry eME, ForgeEquipmentUpgrade manager)
	{
		this.Equipment = eME;
		// Quantity is cast from long to int; the upgrade screen adjusts this count as pieces are
		// slotted.
		this.Count = (int)eME.Quantity;
		this.upgradeManager = manager;
	}

	public EquipmentModelEntry Equipment
	{
		get
		{
			return this.equipment;
		}
		set
		{
			this.SetProperty<EquipmentModelEntry>(ref this.equipment, value, "Equipment", null);
		}
	}

	public int Count
	{
		get
		{
			return this.count;
		}
		set
		{
			this.SetProperty<int>(ref this.count, value, "Count", null);
		}
	}

	public ICommand SelectEquipmentCommand
	{
		get
		{
			if (this.selectEquipmentCommand == null)
			{
				this.selectEquipmentCommand = new RelayCommand(delegate(object arg)
				{
					this.SelectEquipment();
				});
			}
			return this.selectEquipmentCommand;
		}
	}

	/// <summary>
	/// The command argument is ignored; the slot that receives this entry is the manager's
	/// CurrentSlot.
	/// </summary>
	private void SelectEquipment()
	{
		this.upgradeManager.SelectEquipment(this);
	}

	private EquipmentModelEntry equipment;

	private ForgeEquipmentUpgrade upgradeManager;

	private int count;

	private ICommand selectEquipmentCommand;
}
