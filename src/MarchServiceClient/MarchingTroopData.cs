/*
 * A single loadout entry sent in march requests: a troop definition id and how many of that troop
 * to send.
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

namespace MarchServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class MarchingTroopData
	{
		[JsonProperty("troop_def")]
		public long troopDef;

		[JsonProperty("quantity")]
		public long quantity;
	}
}
