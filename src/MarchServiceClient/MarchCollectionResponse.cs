/*
 * Deserialization target for the multi-march results of the by-owner lookup and the map-area
 * search in MarchService. The list starts empty, so a reply without a "marches" key yields an
 * empty list.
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
using System.Collections.Generic;
using GameShared.Map;

namespace MarchServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class MarchCollectionResponse  
	{
		[JsonProperty("marches")]
		public List<MarchResponseObject> marches = new List<MarchResponseObject>();

		[JsonProperty("metadata")]
		public MetadataSet metadata;
	}
}
