/*
 * Validates item boxes, which carry an ItemGained entry plus TempItemGainedDuration and
 * TempItemGainedSlot. The gained item must have a positive quantity and must exist in the
 * ItemTable. Whether that item has a slot decides whether TempItemGainedSlot must be non-zero or
 * left at zero. Neither the duration nor the slot may be negative. The opposite check reports any
 * of these three fields when set on an item of another type.
 */
using System;

namespace GameShared
{
	/// An ItemType that gives one of another ItemType.
	public class ItemBox : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (item.ItemGained != null)
			{
				ec.Add(string.Format("ItemGained[{0}] set but not an ItemBox", item.ItemGained.Item.Name));
			}

			if (item.TempItemGainedDuration != 0)
			{
				ec.Add(string.Format("TempItemGainedDuration [{0}] exists but not an ItemBox", item.TempItemGainedDuration));
			}

			if (item.TempItemGainedSlot != 0)
			{
				ec.Add(string.Format("TempItemGainedSlot [{0}] exists but not an ItemBox", item.TempItemGainedSlot));
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (null == item.ItemGained)
			{
				ec.Add("Did not find ItemGained for an ItemBox");
			}
			else
			{
				if(item.ItemGained.Quantity <= 0)
				{
					ec.Add(string.Format("Item Gained Quantity must be positive and non-zero. Found {0}", item.ItemGained.Quantity));
				}

				ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
				Item gainedItem = itemTable.Get(item.ItemGained.Item);

				if (null == gainedItem)
				{
					ec.Add(string.Format("Item Gained Item [{0}] not found in the item table!", item.ItemGained.Item.Name));
				}
				else
				{
					// Zero stands for "no slot". A slotted item with slot 0 is reported, and so is
					// an unslotted item with a non-zero slot, for example slot 2.
					if (gainedItem.HasSlot() && item.TempItemGainedSlot == 0)
					{
						ec.Add(string.Format("Item Gained Item [{0}] requires a slot, but no Temp Item Gained Slot is specified!", item.ItemGained.Item.Name));
					}
					else if (!gainedItem.HasSlot() && item.TempItemGainedSlot != 0)
					{
						ec.Add(string.Format("Item Gained Item [{0}] can't have a slot, but Temp Item Gained Slot is specified ({1})!", item.ItemGained.Item.Name, item.TempItemGainedSlot));
					}
				}
			}

			if (item.TempItemGainedDuration < 0)
			{
				ec.Add(string.Format("TempItemGainedDuration [{0}] can't be negative", item.TempItemGainedDuration));
			}
			// The test is >=, so 2147483647 itself is rejected. Only durations strictly below the
			// 32-bit maximum pass.
			if (item.TempItemGainedDuration >= Int32.MaxValue)
			{
				ec.Add(string.Format("TempItemGainedDuration [{0}] can't be > {1}. For now, MGP doesn't support 64 bit durations.", item.TempItemGainedDuration, Int32.MaxValue));
			}

			if (item.TempItemGainedSlot < 0)
			{
				ec.Add(string.Format("TempItemGainedSlot [{0}] can't be negative", item.TempItemGainedSlot));
			}
		}
	}
}
