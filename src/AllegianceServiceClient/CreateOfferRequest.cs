/*
 * JSON body for creating an offer; only the offer type is serialized, as offer_type.
 */
using Newtonsoft.Json;
using Turbine.ComponentModel;
using GameShared.Map;

namespace AllegianceServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CreateOfferRequest : SealableObject
	{
		[JsonProperty("offer_type")]
		public string type;
	}
}
