/*
 * JSON models for the scouting service's incoming-marches reply: GetIncomingMarchesResponse holds
 * a list of IncomingMarch records plus the player's metadata. Because of OptIn, only members
 * marked [JsonProperty] are read or written, and the private setters are filled by Json.NET during
 * deserialization.
 */
using Newtonsoft.Json;
using GameShared.Player;
using GameShared.Map;

namespace ScoutingServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class IncomingMarch
	{
		[JsonProperty("id")]
		public long ID { get; private set; }

		[JsonProperty("march_type")]
		public string MarchType { get; private set; }

		[JsonProperty("owner_id")]
		public string OwnerID { get; private set; }

		[JsonProperty("state")]
		public string State { get; private set; }

		/// <summary>
		/// The map rectangle is read through MapRectIntegerJsonConverter, not Json.NET's default
		/// object mapping.
		/// </summary>
		[JsonProperty("destination")]
		[JsonConverter(typeof(MapRectIntegerJsonConverter))]
		public MapRect Destination { get; private set; }

		/// <summary>
		/// With NullValueHandling.Ignore, a null value is left out when writing, and a JSON null is
		/// skipped when reading, so the property stays null.
		/// </summary>
		[JsonProperty("destination_node_id", NullValueHandling = NullValueHandling.Ignore)]
		public long? DestinationNodeId { get; private set; }

		/// <summary>
		/// A public field, unlike its neighbours, but OptIn still includes it because it carries
		/// [JsonProperty].
		/// </summary>
		[JsonProperty("marker_def", NullValueHandling = NullValueHandling.Ignore)]
		public long? MarkerDef = null;

		[JsonProperty("rally_march_id", NullValueHandling = NullValueHandling.Ignore)]
		public int? RallyMarchID { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class GetIncomingMarchesResponse
	{
		[JsonProperty("marches")]
		public System.Collections.Generic.List<IncomingMarch> Marches { get; private set; }

		[JsonProperty("metadata")]
		public PlayerMetadata Metadata { get; private set; }
	}
}
