using GameShared;
using Turbine.ComponentModel;

// Token: 0x020001FB RID: 507
public class ForgeEquipmentUpgradeStatEntry : NotificationObject
{
	// Token: 0x060012AB RID: 4779 RVA: 0x0006CAC8 File Offset: 0x0006ACC8
	public ForgeEquipmentUpgradeStatEntry(PropertyModderEntry propProg, int level)
	{
		this.PropertyStaticData = StaticDataProvider.Get<PropertyTable>().Get((long)propProg.Property);
		// The progression is zero based, so for level 3 the current value is read at index 2 and
		// the next value at index 3.
		this.CurrentValue = (int)propProg.GetLongProgressionValue((long)(level - 1));
		this.NextValue = (int)propProg.GetLongProgressionValue((long)level);
	}

	// Token: 0x1700035F RID: 863
	// (get) Token: 0x060012AC RID: 4780 RVA: 0x0006CB1C File Offset: 0x0006AD1C
	// (set) Token: 0x060012AD RID: 4781 RVA: 0x0006CB24 File Offset: 0x0006AD24
	public Property PropertyStaticData
	{
		get
		{
			return this.propertyStaticData;
		}
		set
		{
			this.SetProperty<Property>(ref this.propertyStaticData, value, "PropertyStaticData", null);
		}
	}

	// Token: 0x17000360 RID: 864
	// (get) Token: 0x060012AE RID: 4782 RVA: 0x0006CB39 File Offset: 0x0006AD39
	// (set) Token: 0x060012AF RID: 4783 RVA: 0x0006CB41 File Offset: 0x0006AD41
	public int CurrentValue
	{
		get
		{
			return this.currentValue;
		}
		set
		{
			this.SetProperty<int>(ref this.currentValue, value, "CurrentValue", null);
		}
	}

	// Token: 0x17000361 RID: 865
	// (get) Token: 0x060012B0 RID: 4784 RVA: 0x0006CB56 File Offset: 0x0006AD56
	// (set) Token: 0x060012B1 RID: 4785 RVA: 0x0006CB5E File Offset: 0x0006AD5E
	public int NextValue
	{
		get
		{
			return this.nextValue;
		}
		set
		{
			this.SetProperty<int>(ref this.nextValue, value, "NextValue", null);
		}
	}

	// Token: 0x04000D77 RID: 3447
	private Property propertyStaticData;

	// Token: 0x04000D78 RID: 3448
	private int currentValue;

	// Token: 0x04000D79 RID: 3449
	private int nextValue;
}
