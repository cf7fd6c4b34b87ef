using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject( MemberSerialization.OptIn )]
	public class InventoryResponse
	{
		public InventoryResponse()
		{
		}

		/// <summary>
		/// Gets or sets the owners.
		/// 
		/// The keys of this dictionary are the ids of the owners.
		/// Each value is a map where the keys are the bag type, in their string name form, and the value is a list of items.
		/// </summary>
		/// <value>The owners.</value>
		[JsonProperty( "owners" )]
		public Dictionary<Guid, Dictionary<string, List<InventoryItem>>> Owners
		{
			get;
			set;
		} = new Dictionary<Guid, Dictionary<string, List<InventoryItem>>>();

		public List<InventoryItem> GetBag( Guid ownerId, string bagType )
		{
			Dictionary<string, List<InventoryItem>> accountBags;
			if ( Owners.TryGetValue( ownerId, out accountBags ) )
			{
				List<InventoryItem> bag;
				if ( accountBags.TryGetValue( bagType, out bag ) )
				{
					return bag;
				}
			}
			return null;
		}

		public override string ToString()
		{
			return JsonConvert.SerializeObject( this, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, Formatting = Formatting.Indented } );
		}

		/// <summary>
		/// Uses InventoryResponse's internal data to find an item and returns it.
		/// </summary>
		/// <returns>the inventory item, or null if it isn't found</returns>
		/// <param name="itemID">the id of the item to get</param>
		public InventoryItem GetInventoryItem( long itemID )
		{
			foreach ( var kv in Owners )
			{
				foreach ( var kv2 in kv.Value )
				{
					for ( int i = 0; i < kv2.Value.Count; i++ )
					{
						var item = kv2.Value[i];
						if ( item.id == itemID )
						    return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns an item in a specific slot of a specific bag for a specific owner account.
		/// </summary>
		/// <param name="ownerId">Owner account</param>
		/// <param name="bagType">Bag type</param>
		/// <param name="slot">Bag slot</param>
		public InventoryItem GetInventoryItem(Guid ownerId, string bagType, int slot)
		{
			//get account bag
			Dictionary<string, List<InventoryItem>> accountBag = null;
			if(!Owners.TryGetValue(ownerId, out accountBag))
			{
				return null;
			}

			//find the bag
			List<InventoryItem> bag = null;
			if(!accountBag.TryGetValue(bagType, out bag))
			{
				return null;
			}

			//Get item in slot
			return bag.Where(invItem => invItem.slot == slot).FirstOrDefault();
		}

		public override bool Equals( object obj )
		{
			if ( ReferenceEquals( obj, this ) )
				return true;
			InventoryResponse I_other = obj as InventoryResponse;
			if ( I_other == null )
				return false;
			// Equal when both have the same owners and each owner's bags hold equal items in the
			// same order.
			if ( Owners.Count() != I_other.Owners.Count )
				return false;
			if ( Owners.Keys.Except( I_other.Owners.Keys ).Any() )
				return false;
			foreach ( var kv in Owners )
			{
				if ( !InnerDictionaryEquals( kv.Value, I_other.Owners[kv.Key] ) )
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			// Hashes owner ids only, which stays consistent with Equals since equal responses
			// share those keys.
			return Owners.Keys.Aggregate( 0, ( int accumulatedHash, Guid currentGuid ) => accumulatedHash ^ currentGuid.GetHashCode() );
		}


		private static bool InnerDictionaryEquals( Dictionary<string, List<InventoryItem>> A, Dictionary<string, List<InventoryItem>> B )
		{
			if ( ReferenceEquals( A, B ) )
				return true;
			if ( A.Count() != B.Count )
				return false;
			if ( A.Keys.Except( B.Keys ).Any() )
				return false;
			foreach ( var kv in A )
			{
				if ( !kv.Value.SequenceEqual( B[kv.Key] ) )
					return false;
			}
			return true;
		}
	}
}
