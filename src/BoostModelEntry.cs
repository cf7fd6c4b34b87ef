/*
 * Holds one boost item's state from the inventory cache: quantity, item ID, update stamp and
 * active period, plus the boost static data looked up when its DID is set. UpdateFromCache
 * overwrites the state from a cache item, or resets it when the item is deleted or empty, and
 * UpdateBasedOnUpdateStamp resets it when a newer full refresh did not touch it.
 */
using System;
using GameShared;

using Turbine.ComponentModel;

public class BoostModelEntry : NotificationObject
{
	private long quantity;
	private long id;
	private DataID did;
	private GameShared.Boost boostStaticData;

	public BoostModelEntry(DataID itemDID, long itemID, long count, ulong updateStamp)
	{
		DID = itemDID;

		ID = itemID;

		Quantity = count;

		ItemStamp = updateStamp;
	}

	public BoostModelEntry(InventoryItem item)
	{
		InitializeFromInventoryItem(item);
	}
	/// <summary>
	/// Can only initialize it once and then call UpdateFromCache.
	/// </summary>
	public void InitializeFromInventoryItem(InventoryItem item)
	{
		DID = DataIDService.Current.GetDataIDByID(item.item_def);
		UpdateFromCache(item);
	}

	public void UpdateFromCache(InventoryItem item)
	{
		if(	item.is_deleted ||
			item.quantity == 0)
		{
			SetToDefault();
		}
		else
		{
			// ID is taken only while unset, so the first non-zero item ID stays until a reset
			// clears it.
			if(!item.is_deleted && ID == 0 && item.id != 0)
			{
				ID = item.id;
			}

			Quantity = item.quantity;

			ItemStamp = item.update_stamp;
			StartTime = item.last_used;
			EndTime = item.buff_end_time;
		}
	}

	public void UpdateBasedOnUpdateStamp(UInt64 updateStamp)
	{
		if(ItemStamp < updateStamp)
		{
			SetToDefault();
		}
	}

	private void SetToDefault()
	{
		Quantity = 0;
		ID = 0;
		StartTime = DateTime.MinValue;
		EndTime = DateTime.MinValue;
	}
	
	public bool IsInvalid
	{
		get { return BoostStaticData == null; }//MissingDataCheck
	}

	public long Quantity
	{
		get { return quantity; }
		set { SetProperty(ref quantity, value, "Quantity"); }
	}

	public long ID
	{
		get{ return id; }
		set{ SetProperty(ref id, value, "ID"); }
	}

	public DataID DID
	{
		get{ return did; }
		private set
		{
			// Static data is reloaded only when the DID actually changes and is not Invalid.
			// Otherwise BoostStaticData keeps its value, and IsInvalid stays true if it was never
			// set.
			if(SetProperty(ref did, value, "DID"))
			{
				if(DataID.Invalid != DID)
				{
					BoostStaticData = StaticDataProvider.Get<GameShared.BoostTable>().Get((long)DID);
				}
			}
		}
	}

	public GameShared.Boost BoostStaticData
	{
		get{ return boostStaticData; }
		set{ SetProperty(ref boostStaticData, value, "BoostStaticData"); }
	}

	public bool IsActive
	{
		// After SetToDefault, EndTime is MinValue, so a reset entry is never active.
		get{ return DateTime.Compare(EndTime, DateTimeService.Current.UtcNow) > 0; }
	}

	public UInt64 ItemStamp { get; set; }

	public DateTime StartTime { get; set; }

	public DateTime EndTime { get; set; }
}
