/*
 * One troop entry in a march loadout: Newtonsoft fills in the quantity and the private troop id,
 * and TroopData turns that id into static troop data on demand.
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
using Turbine.ComponentModel;
using GameShared.Combat;

namespace MarchServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class MarchLoadoutResponseObject : NotificationObject
	{
		[JsonProperty("quantity")]
		public long Quantity { get; set; }

		/// <summary>
		/// It is private, but the JsonProperty attribute still lets Newtonsoft set it during
		/// deserialization.
		/// </summary>
		[JsonProperty("troop_def")]
		long troopID;
		
		DataID TroopDID
		{ 
			get { return DataIDService.Current.GetDataIDByID(troopID); }
		}
		
		/// <summary>
		/// This is resolved on every read, first through DataIDService.Current and then through the
		/// static TroopTable. Nothing is cached, so the result reflects whatever those services
		/// hold at the time of the call.
		/// </summary>
		public TroopDef TroopData
		{
			get { return StaticDataProvider.Get<TroopTable>().Get(TroopDID); }
		}
	}
}
