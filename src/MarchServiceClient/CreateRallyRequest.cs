/*
 * Rally variant of the create-march body that adds a wait time in seconds;
 * MarchService.CreateRallyDeferred posts it to the rally endpoint.
 */
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using Newtonsoft.Json;
using Turbine;
using Turbine.Mgp;
using Turbine.Net;
using Turbine.Net.WebSockets;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using Turbine.WebUtils;

namespace MarchServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CreateRallyRequest : CreateMarchRequest
	{
		/// <summary>
		/// It has no null or default handling, so 0 is still written as wait_time_seconds when no
		/// wait is given.
		/// </summary>
		[JsonProperty("wait_time_seconds")]
		public int waitTime;
		
		public CreateRallyRequest(string _march_type, List<MarchingTroopData> _loadout, 
			long? _destinationNodeId = null, MapCoord? _destination = null, long _markerDef = 0l, int _waitTime = 0) : base(_march_type, _loadout, _destinationNodeId, _destination, _markerDef) 
		{
			waitTime = _waitTime;
		}
	}
}
