/*
 * Reply to a create-march, create-rally or join-rally call, carrying the new march along with
 * inventory and stamina snapshots; MarchService passes the inventory on to InventoryCache.
 */
using Turbine.Threading.Deferrable;
using Turbine.Net;
using Turbine.Net.WebSockets;
using Turbine.Unity;
using Turbine.WebUtils;
using Turbine.Mgp;
using Turbine;
using GameShared;
using Newtonsoft.Json;
using GameShared.Map;
using StaminaServiceClient;


namespace MarchServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CreateMarchResponse 
	{
		[JsonProperty("inventory")]
		public InventoryResponse inventory;
		
		[JsonProperty("march")]
		public MarchResponseObject march;


		[JsonProperty("stamina")]
		public StaminaResponse stamina;

		/// <summary>
		/// Renders indented JSON with default-valued members dropped; the Log.Trace calls in
		/// MarchService format the response through this.
		/// </summary>
		public override string ToString()
		{
			return JsonConvert.SerializeObject(this, 
				new JsonSerializerSettings() { Formatting = Formatting.Indented, DefaultValueHandling = DefaultValueHandling.Ignore });
		}
	}
}
