/*
 * Builds a JSON payload with an item definition number and a new transaction id; opt-in mode
 * serializes only the two marked properties.
 */
namespace ItemServiceClient
{
	using Newtonsoft.Json;
	using GameShared;
	using System;
	using Turbine.Mgp;
	using Turbine.Mgp.Accounts;

	[JsonObject( MemberSerialization.OptIn )]
	public class ShieldRequest
	{
		[JsonProperty( "item_def" )]
		public Int64 ItemDef { get; set; }

		[JsonProperty( "transaction_id" )]
		public Guid TransactionID { get; protected set; }

		public ShieldRequest( DataID itemDef )
		{
			this.ItemDef = (Int64)itemDef;
			// Each request object gets its own GUID.
			this.TransactionID = Guid.NewGuid();
		}
	}
}
