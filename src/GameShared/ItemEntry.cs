/*
 * Adds an optional slot to an item and quantity. Equality requires the same item, quantity and
 * slot, and an entry with no slot is written as text without the "@ slot" part.
 */
using System;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ItemEntry : ItemQuantity
	{
		/// <summary>
		/// IgnoreAndPopulate leaves a null slot out of the JSON and sets it back to null when the
		/// field is absent on read.
		/// </summary>
		[JsonProperty(DefaultValueHandling=DefaultValueHandling.IgnoreAndPopulate)]
		public int? Slot { get; set; }
		
		public ItemEntry(DataID type, long amount, int? slot) : base(type, amount)
		{
			Slot = slot;
		}

		public override string ToString()
		{
			if (!Slot.HasValue)
			{
				return string.Format("{0} : {1}", Item.Name, Quantity);
			}
			return string.Format("{0} : {1} @ {2}", Item.Name, Quantity, Slot);
		}

		public override bool Equals(object i_obj)
		{
			if (i_obj == null)
			{
			    return false;
			}
			if (!(i_obj is ItemEntry))
			{
			    return false;
			}
			ItemEntry entry = (ItemEntry)i_obj;
			return Item.Equals(entry.Item) && Quantity == entry.Quantity && Slot.Equals(entry.Slot);
		}

		public override int GetHashCode()
		{
			return Item.GetHashCode() ^ Quantity.GetHashCode() ^ Slot.GetHashCode();
		}
	}
}
