/*
 * Holds one crafting-material slot as bindable state. SetMaterial loads an item and a quantity and
 * clears any earlier slotting, then SlotMaterial records the chosen quality and marks the slot
 * filled. Every property setter goes through SetProperty so bound views are notified.
 */
using GameShared;
using Turbine.ComponentModel;

public class ForgeCraftingMaterialSlot : NotificationObject
{
	public void SetMaterial(ItemQuantity itemQuantity)
	{
		DataID item = DataID.Invalid;
		long quantity = -1L;
		if (itemQuantity != null)
		{
			item = itemQuantity.Item;
			quantity = itemQuantity.Quantity;
		}
		// A null material means the slot is locked, the quantity stays -1, and the item lookup is
		// made with DataID.Invalid.
		this.IsLocked = (itemQuantity == null);
		this.IsSlotted = false;
		// Slotting and quality are reset on each call, so SlotMaterial must come after
		// SetMaterial.
		this.Quality = 0;
		this.Quantity = quantity;
		this.MaterialData = StaticDataProvider.Get<ItemTable>().Get((long)item);
	}

	public void SlotMaterial(int quality)
	{
		this.Quality = quality;
		this.IsSlotted = true;
	}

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

	private int slotNumber;

	private Item materialData;

	private bool isSlotted;

	private int quality;

	/// <summary>
	/// Until SetMaterial runs, a new slot reads as locked with a quantity of 1.
	/// </summary>
	private bool isLocked = true;

	private long quantity = 1L;
}
