/*
 * Describes one inventory item as returned from RPC calls: its definition, quantity, slot, level,
 * timers, production state and deletion flag. Copy takes every field but update_stamp and gives
 * the copy its own InProgress, so changing one item's progress leaves the other alone. Equals
 * compares the same fields, in_progress by value, and also ignores update_stamp. The same item
 * seen on two refreshes therefore compares equal when its data match.
 */
using System;
using System.Linq;

namespace GameShared
{
	// Returned from avro RPC calls
	public class InventoryItem
	{
		public InventoryItem()
		{
		}

		public InventoryItem( InventoryItem i_other )
		{
			Copy( i_other );
		}

		public long id
		{ get; set; }

		public long item_def
		{ get; set; }

		public long quantity
		{ get; set; }

		public int slot
		{ get; set; }

		public int level
		{ get; set; }

		public DateTime cooldown
		{ get; set; }

		public long producing_id
		{ get; set; }

		public InProgress in_progress
		{ get; set; }

		public bool is_deleted
		{ get; set; }

		public DateTime last_used
		{ get; set; }

		public DateTime buff_end_time
		{ get; set; }

		public bool is_buff
		{ get; set; }

		/// <summary>
		/// Gets or sets the "update stamp" of this item.
		/// The update stamp is a number indicating which "refresh" the item was last updated on.
		/// </summary>
		/// <value>The update stamp.</value>
		public ulong update_stamp { get; set; }

		public override string ToString()
		{
			// Formats the item as indented JSON, which is what the inventory cache's trace logs
			// print for an item.
			return JsonUtils.Serialize( this, true );
		}

		public void Copy( InventoryItem i_other )
		{
			id = i_other.id;
			item_def = i_other.item_def;
			quantity = i_other.quantity;
			slot = i_other.slot;
			level = i_other.level;
			cooldown = i_other.cooldown;
			producing_id = i_other.producing_id;
			// A null in_progress stays null rather than being replaced by an empty InProgress.
			if ( i_other.in_progress == null )
			{
				in_progress = null;
			}
			else
			{
				in_progress = new InProgress( i_other.in_progress );
			}
			is_deleted = i_other.is_deleted;
			last_used = i_other.last_used;
			buff_end_time = i_other.buff_end_time;
			is_buff = i_other.is_buff;
		}

		public override bool Equals( Object obj )
		{
			if ( obj == this )
			{
				return true;
			}

			InventoryItem i_other = obj as InventoryItem;
			if ( i_other == null )
			{
				return false;
			}
			// in_progress counts null against null as equal and otherwise defers to
			// InProgress.Equals.
			return ( id == i_other.id )
					&& ( item_def == i_other.item_def )
					&& ( quantity == i_other.quantity )
					&& ( slot == i_other.slot )
					&& ( level == i_other.level )
					&& cooldown.Equals( i_other.cooldown )
					&& ( producing_id == i_other.producing_id )
					&& ( in_progress == null ? i_other.in_progress == null : in_progress.Equals( i_other.in_progress ) )
					&& is_deleted == i_other.is_deleted
					&& last_used.Equals( i_other.last_used )
					&& buff_end_time.Equals( i_other.buff_end_time )
					&& is_buff == i_other.is_buff;
		}

		public override int GetHashCode()
		{
			return id.GetHashCode()
					^ item_def.GetHashCode()
					^ quantity.GetHashCode()
					^ slot.GetHashCode()
					^ level.GetHashCode()
					^ cooldown.GetHashCode()
					^ producing_id.GetHashCode()
					^ ( in_progress == null ? 0 : in_progress.GetHashCode()
					^ last_used.GetHashCode()
					^ buff_end_time.GetHashCode()
					^ is_buff.GetHashCode() );
		}
	}
}
