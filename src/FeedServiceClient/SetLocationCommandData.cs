using System;
using Newtonsoft.Json;
using GameShared;

namespace FeedServiceClient
{
	/// <summary>
	/// Command for refreshing the subscription time (i.e. reseting the expiration time) and setting
	/// the player's current zone/location for chat and map view subscriptions.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SetLocationCommandData
	{
		/// <summary>
		/// The client's feed_id.
		/// </summary>
		[JsonProperty("feed_id")]
		public Guid FeedID { get; set; }

		/// <summary>
		/// X-coordinate for the map location (center of the map viewport), in meters from the world origin.
		/// 
		/// Optional.
		/// </summary>
		[JsonProperty("x", DefaultValueHandling=DefaultValueHandling.Include)]
        [JsonConverter(typeof(ToStringConverter<short>))]
		public short x { get; set; }

		/// <summary>
		/// Y-coordinate for the map location (center of the map viewport), in meters from the world origin.
		/// 
		/// Optional.
		/// </summary>
		[JsonProperty("y", DefaultValueHandling=DefaultValueHandling.Include)]
        [JsonConverter(typeof(ToStringConverter<short>))]
		public short y { get; set; }

		/// <summary>
		/// Width of map viewport, in meters.
		/// 
		/// Optional.
		/// </summary>
		[JsonProperty("w", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(ToStringConverter<short>))]
		public short width { get; set; }

		/// <summary>
		/// Height of map viewport, in meters.
		/// 
		/// Optional.
		/// </summary>
		[JsonProperty("h", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(ToStringConverter<short>))]
		public short height { get; set; }
	}
}
