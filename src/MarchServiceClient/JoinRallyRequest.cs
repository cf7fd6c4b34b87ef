/*
 * Join-rally body that fixes the march type to "join-rally", sets no destination, and adds the
 * rally owner's id.
 */
using System;
using GameShared;
using GameShared.Map;
using Newtonsoft.Json;

using System.Collections.Generic;

namespace MarchServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JoinRallyRequest : CreateMarchRequest
	{
	
		/// <summary>
		/// It has no JsonProperty tag, so opt-in serialization keeps it out of the body;
		/// MarchService.JoinRallyDeferred puts it in the URL path instead.
		/// </summary>
		public long rallyID;
		
		[JsonProperty("owner_id")]
		public Guid ownerID;
		
		public JoinRallyRequest(long _rallyID, List<MarchingTroopData> _loadout, Guid _ownerID, long _markerDef = 0l) : base("join-rally", _loadout, null, null, _markerDef) 
		{
			rallyID = _rallyID;
			ownerID = _ownerID;
		}
	}
}
