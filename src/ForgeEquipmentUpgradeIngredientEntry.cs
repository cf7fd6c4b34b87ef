using GameClient;
using Turbine.ComponentModel;

// Token: 0x020001F7 RID: 503
public class ForgeEquipmentUpgradeIngredientEntry : NotificationObject
{
	// Token: 0x06001298 RID: 4760 RVA: 0x0006C93F File Offset: 0x0006AB3F
	public ForgeEquipmentUpgradeIngredientEntry(EquipmentModelEntry eME, ForgeEquipmentUpgrade manager)
	{
		this.Equipment = eME;
		// Quantity is cast from long to int; the upgrade screen adjusts this count as pieces are
		// slotted.
		this.Count = (int)eME.Quantity;
		this.upgradeManager = manager;
	}

	// Token: 0x1700034F RID: 847
	// (get) Token: 0x06001299 RID: 4761 RVA: 0x0006C986 File Offset: 0x0006AB86
	// (set) Token: 0x0600129A RID: 4762 RVA: 0x0006C99C File Offset: 0x0006AB9C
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

	// Token: 0x17000350 RID: 848
	// (get) Token: 0x0600129B RID: 4763 RVA: 0x0006C9B1 File Offset: 0x0006ABB1
	// (set) Token: 0x0600129C RID: 4764 RVA: 0x0006C9C7 File Offset: 0x0006ABC7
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

	// Token: 0x17000351 RID: 849
	// (get) Token: 0x0600129F RID: 4767 RVA: 0x0006C9DC File Offset: 0x0006ABDC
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

	// Token: 0x060012A0 RID: 4768 RVA: 0x0006C9FE File Offset: 0x0006ABFE
	private void SelectEquipment()
	{
		this.upgradeManager.SelectEquipment(this);
	}

	// Token: 0x04000D6F RID: 3439
	private EquipmentModelEntry equipment;

	// Token: 0x04000D70 RID: 3440
	private ForgeEquipmentUpgrade upgradeManager;

	// Token: 0x04000D71 RID: 3441
	private int count;

	// Token: 0x04000D72 RID: 3442
	private ICommand selectEquipmentCommand;
}
