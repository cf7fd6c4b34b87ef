/*
 * Response to an offer claim, holding the claimed purchases read from the "purchases" array.
 */
using Newtonsoft.Json;

namespace ServiceClients.Offer.Response
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ClaimResponse
	{
		[JsonProperty("purchases")]
		public ClaimedPurchase[] Purchases;
	}
}
