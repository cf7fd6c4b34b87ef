/*
 * JSON shapes for liege search results. The collection maps each liege's Guid to an entry holding
 * follower count, tag, top liege and height, and carries metadata alongside. Only properties
 * marked JsonProperty are serialized.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Turbine.ComponentModel;
using GameShared.Map;
using AllegianceServiceClient;

namespace AllegianceServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class LiegeSearchCollectionResponse
	{
		[JsonProperty("lieges")]
		public Dictionary<Guid, LiegeSearchResponse> lieges;

		[JsonProperty("metadata")]
		public MetadataSet metadata;
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class LiegeSearchResponse : NotificationObject
	{

		[JsonProperty("followers")]
		public int Followers { get; set; }

		[JsonProperty("tag")]
		public string Tag { get; set; }

		[JsonProperty("top_liege")]
		public string TopLiege { get; set; }

		[JsonProperty("height")]
		public int Height { get; set; }

	}
}
