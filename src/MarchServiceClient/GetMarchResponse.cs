/*
 * Deserialization target for single march and rally lookups, holding the marches found, troop
 * loadouts keyed by Guid, and the metadata requested with metadata=1.
 */
using Turbine.Threading.Deferrable;
using Turbine.Net;
using Turbine.Net.WebSockets;
using Turbine.Unity;
using Turbine.WebUtils;
using Turbine.Mgp;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using GameShared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using GameShared.Map;

namespace MarchServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class GetMarchResponse  
	{
		/// <summary>
		/// It starts empty, so a reply without a "marches" key leaves an empty list rather than
		/// null.
		/// </summary>
		[JsonProperty("marches")]
		public List<MarchResponseObject> marches = new List<MarchResponseObject>();

		[JsonProperty("troops")]
		public Dictionary<Guid, NotifyList<MarchLoadoutResponseObject>> troopLoadout;

		[JsonProperty("metadata")]
		public MetadataSet metadata;
	}
}
