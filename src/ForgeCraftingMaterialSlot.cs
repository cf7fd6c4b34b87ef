using GameShared;
using Turbine.ComponentModel;

// Token: 0x02000197 RID: 407
public class ForgeCraftingMaterialSlot : NotificationObject
{
	// Token: 0x06001056 RID: 4182 RVA: 0x0005E58A File Offset: 0x0005C78A
	public void SetMaterial(ItemQuantity itemQuantity)
	{
		// A null quantity leaves the slot locked, with an invalid item ID and a quantity of -1.
		DataID item = DataID.Invalid;
		long quantity = -1L;
		if (itemQuantity != null)
		{
			item = itemQuantity.Item;
			quantity = itemQuantity.Quantity;
		}
		// Locked exactly when no material was given; an earlier slotting is cleared either way.
		this.IsLocked = (itemQuantity == null);
		this.IsSlotted = false;
		this.Quality = 0;
		this.Quantity = quantity;
		// The table is looked up even for DataID.Invalid, so MaterialData for a locked slot is
		// whatever the table returns for that ID.
		this.MaterialData = StaticDataProvider.Get<ItemTable>().Get((long)item);
	}

	// Token: 0x06001057 RID: 4183 RVA: 0x0005E5C4 File Offset: 0x0005C7C4
	public void SlotMaterial(int quality)
	{
		// The quality is set before IsSlotted, so a binding reacting to IsSlotted already reads
		// the new quality.
		this.Quality = quality;
		this.IsSlotted = true;
	}

	// Token: 0x17000251 RID: 593
	// (get) Token: 0x06001058 RID: 4184 RVA: 0x0005E5D4 File Offset: 0x0005C7D4
	// (set) Token: 0x06001059 RID: 4185 RVA: 0x0005E5DC File Offset: 0x0005C7DC
	public int SlotNumber
	{
		get
		{
			return this.slotNumber;
		}
		set
		{
			this.SetProperty<int>(ref this.slotNumber, value, "SlotNumber", null);
		}
	}

	// Token: 0x17000252 RID: 594
	// (get) Token: 0x0600105A RID: 4186 RVA: 0x0005E5F1 File Offset: 0x0005C7F1
	// (set) Token: 0x0600105B RID: 4187 RVA: 0x0005E5F9 File Offset: 0x0005C7F9
	public bool IsLocked
	{
		get
		{
			return this.isLocked;
		}
		set
		{
			this.SetProperty<bool>(ref this.isLocked, value, "IsLocked", null);
		}
	}

	// Token: 0x17000253 RID: 595
	// (get) Token: 0x0600105C RID: 4188 RVA: 0x0005E60E File Offset: 0x0005C80E
	// (set) Token: 0x0600105D RID: 4189 RVA: 0x0005E616 File Offset: 0x0005C816
	public Item MaterialData
	{
		get
		{
			return this.materialData;
		}
		set
		{
			this.SetProperty<Item>(ref this.materialData, value, "MaterialData", null);
		}
	}

	// Token: 0x17000254 RID: 596
	// (get) Token: 0x0600105E RID: 4190 RVA: 0x0005E62B File Offset: 0x0005C82B
	// (set) Token: 0x0600105F RID: 4191 RVA: 0x0005E633 File Offset: 0x0005C833
	public bool IsSlotted
	{
		get
		{
			return this.isSlotted;
		}
		set
		{
			this.SetProperty<bool>(ref this.isSlotted, value, "IsSlotted", null);
		}
	}

	// Token: 0x17000255 RID: 597
	// (get) Token: 0x06001060 RID: 4192 RVA: 0x0005E648 File Offset: 0x0005C848
	// (set) Token: 0x06001061 RID: 4193 RVA: 0x0005E650 File Offset: 0x0005C850
	public int Quality
	{
		get
		{
			return this.quality;
		}
		set
		{
			this.SetProperty<int>(ref this.quality, value, "Quality", null);
		}
	}

	// Token: 0x17000256 RID: 598
	// (get) Token: 0x06001062 RID: 4194 RVA: 0x0005E665 File Offset: 0x0005C865
	// (set) Token: 0x06001063 RID: 4195 RVA: 0x0005E66D File Offset: 0x0005C86D
	public long Quantity
	{
		get
		{
			return this.quantity;
		}
		set
		{
			this.SetProperty<long>(ref this.quantity, value, "Quantity", null);
		}
	}

	// Token: 0x04000B29 RID: 2857
	private int slotNumber;

	// Token: 0x04000B2A RID: 2858
	private Item materialData;

	// Token: 0x04000B2B RID: 2859
	private bool isSlotted;

	// Token: 0x04000B2C RID: 2860
	private int quality;

	// Token: 0x04000B2D RID: 2861
	private bool isLocked = true;

	// Token: 0x04000B2E RID: 2862
	private long quantity = 1L;
}
