/*
 * Wraps one equipment slot as a selectable list row that points back to the shared
 * ForgeEquipmentManager. Running SelectSlotCommand sets the manager's focus slot. The manager then
 * calls UpdateSelectedState on every row, which compares slot numbers to set IsSelected.
 */
using GameShared;
using Turbine.ComponentModel;

public class ForgeEquipmentEntry : NotificationObject
{
	public EquipmentSlot EquipmentSlotData
	{
		get
		{
			return this.equipmentSlotData;
		}
		set
		{
			this.SetProperty<EquipmentSlot>(ref this.equipmentSlotData, value, "EquipmentSlotData", null);
		}
	}

	public ForgeEquipmentManager ForgeManager
	{
		get
		{
			return this.forgeManager;
		}
		set
		{
			this.SetProperty<ForgeEquipmentManager>(ref this.forgeManager, value, "ForgeManager", null);
		}
	}

	public ICommand SelectSlotCommand
	{
		get
		{
			if (this.selectSlotCommand == null)
			{
				this.selectSlotCommand = new RelayCommand(delegate(object arg)
				{
					this.SelectSlot();
				});
			}
			return this.selectSlotCommand;
		}
	}

	private void SelectSlot()
	{
		this.ForgeManager.FocusEquipmentSlot = this.EquipmentSlotData;
	}

	public bool IsSelected
	{
		get
		{
			return this.isSelected;
		}
		set
		{
			this.SetProperty<bool>(ref this.isSelected, value, "IsSelected", null);
		}
	}

	public void UpdateSelectedState()
	{
		// Compares by SlotNumber, not by reference. ForgeManager and its focus slot must be set
		// before this runs.
		this.IsSelected = (this.ForgeManager.FocusEquipmentSlot.SlotNumber == this.EquipmentSlotData.SlotNumber);
	}

	private EquipmentSlot equipmentSlotData;

	private ForgeEquipmentManager forgeManager;

	private ICommand selectSlotCommand;

	private bool isSelected;
}
