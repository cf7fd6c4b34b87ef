/*
 * Request body for creating a march, serialized opt-in so only the JSON-tagged fields are sent.
 * MarchService.CreateMarchDeferred posts it as the body, and CreateRallyRequest and
 * JoinRallyRequest extend it with extra fields.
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

using System.Collections.Generic;

namespace MarchServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CreateMarchRequest
	{
		[JsonProperty("march_type")]
		public string marchType;

		[JsonProperty("loadout")]
		public List<MarchingTroopData> loadout;
		
		[JsonProperty("marker_def")]
		public long markerDef;

		[JsonProperty("cancel_peace_shield_id")]
		public long cancelPeaceShieldID;
		
		[JsonProperty("destination", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(MapCoordIntegerJsonConverter))]
		public MapCoord? destination = null;
		
		[JsonProperty("destination_node_id", NullValueHandling = NullValueHandling.Ignore)]
		public long? destinationNodeId = null;
		
		/// <summary>
		/// The constructor never sets cancelPeaceShieldID, so it is sent as 0 unless a caller
		/// assigns it afterwards. A null destination or destination node id is left out of the JSON
		/// entirely.
		/// </summary>
		public CreateMarchRequest(string _march_type, List<MarchingTroopData> _loadout, long? _destinationNodeId = null, MapCoord? _destination = null, long _markerDef = 0l) 
		{
			marchType = _march_type;
			loadout = _loadout;
			destinationNodeId = _destinationNodeId;
			destination = _destination;
			markerDef = _markerDef;
		}
	}
}
