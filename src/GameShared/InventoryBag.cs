using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine.Logging;

namespace GameShared
{
	/// <summary>
	/// Represents an inventory bag, which holds an arbitrary list of InventoryItems.
	/// </summary>
	[JsonObject( MemberSerialization.OptIn )]
	class InventoryBag
	{
		/// <summary>
		/// Gets the type of the bag, referring back to the data spec that describes this instance's configuration.
		/// </summary>
		/// <value>The type of the bag.</value>
		[JsonProperty]
		public DataID BagType { get; }

		/// <summary>
		/// Gets a List of entityIDs referring to the items present in this bag.
		/// </summary>
		/// <value>The items.</value>
		[JsonProperty]
		public List<long> Items { get; }

		public InventoryBag( string bagType ) : this( DataID.GetOrCreate( bagType ) )
		{
		}

		public InventoryBag( DataID bagID )
		{
			BagType = bagID;
			Items = new List<long>();
		}

		public void AddItem( long itemID )
		{
			// Does not check for duplicates; callers add an id only when it is not already cached
			// in this bag.
			Items.Add( itemID );
		}

		public bool RemoveItem( long itemID )
		{
			// Removes the first match only and returns false if the id was absent.
			return Items.Remove( itemID );
		}
	}
}
