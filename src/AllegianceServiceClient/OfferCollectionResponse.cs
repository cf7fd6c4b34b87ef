/*
 * JSON response listing a player's offers together with metadata.
 */
using Newtonsoft.Json;
using Turbine.Collections;
using Turbine.ComponentModel;
using GameShared.Map;
using AllegianceServiceClient;

namespace AllegianceServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class OfferCollectionResponse
	{
		[JsonProperty("metadata")]
		public MetadataSet metadata;

		/// <summary>
		/// Starts empty, so it stays non-null when the JSON has no offers key.
		/// </summary>
		[JsonProperty("offers")]
		public NotifyList<OfferResponseObject> offers = new NotifyList<OfferResponseObject>();
	}
}
