/*
 * Request body for an offer claim, carrying a platform id and a purchase receipt under snake_case
 * JSON keys.
 */
using Newtonsoft.Json;
using ServiceClients.Offer.Response;

namespace ServiceClients.Offer.Request
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ClaimRequest
	{
		[JsonProperty("platform_id")]
		public string PlatformId { get; set; }

		[JsonProperty("receipt")]
		public string Receipt { get; set; }
	}
}
