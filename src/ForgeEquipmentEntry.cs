using GameShared;
using Turbine.ComponentModel;

// Token: 0x02000198 RID: 408
public class ForgeEquipmentEntry : NotificationObject
{
	// Token: 0x17000257 RID: 599
	// (get) Token: 0x06001064 RID: 4196 RVA: 0x0005E682 File Offset: 0x0005C882
	// (set) Token: 0x06001065 RID: 4197 RVA: 0x0005E68A File Offset: 0x0005C88A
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

	// Token: 0x17000258 RID: 600
	// (get) Token: 0x06001066 RID: 4198 RVA: 0x0005E69F File Offset: 0x0005C89F
	// (set) Token: 0x06001067 RID: 4199 RVA: 0x0005E6A7 File Offset: 0x0005C8A7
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

	// Token: 0x17000259 RID: 601
	// (get) Token: 0x06001068 RID: 4200 RVA: 0x0005E6BC File Offset: 0x0005C8BC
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

	// Token: 0x06001069 RID: 4201 RVA: 0x0005E6E0 File Offset: 0x0005C8E0
	private void SelectSlot()
	{
		// Setting the focus on the manager refreshes every entry's IsSelected and rebuilds the
		// recipe list.
		this.ForgeManager.FocusEquipmentSlot = this.EquipmentSlotData;
	}

	// Token: 0x1700025A RID: 602
	// (get) Token: 0x0600106A RID: 4202 RVA: 0x0005E6F3 File Offset: 0x0005C8F3
	// (set) Token: 0x0600106B RID: 4203 RVA: 0x0005E6FB File Offset: 0x0005C8FB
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

	// Token: 0x0600106C RID: 4204 RVA: 0x0005E710 File Offset: 0x0005C910
	public void UpdateSelectedState()
	{
		// Slots are matched by SlotNumber rather than by reference, so a different EquipmentSlot
		// instance with the same number still counts as selected. FocusEquipmentSlot must not be
		// null here.
		this.IsSelected = (this.ForgeManager.FocusEquipmentSlot.SlotNumber == this.EquipmentSlotData.SlotNumber);
	}

	// Token: 0x04000B30 RID: 2864
	private EquipmentSlot equipmentSlotData;

	// Token: 0x04000B31 RID: 2865
	private ForgeEquipmentManager forgeManager;

	// Token: 0x04000B32 RID: 2866
	private ICommand selectSlotCommand;

	// Token: 0x04000B33 RID: 2867
	private bool isSelected;
}
