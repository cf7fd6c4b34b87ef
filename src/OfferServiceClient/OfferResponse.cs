/*
 * Maps the offer service's JSON reply: OfferResponse holds an array of Offer entries, each read
 * from snake_case keys, and opt-in serialization binds only the attributed properties. Both types
 * override ToString to dump themselves as indented JSON for logging.
 */
using System;
using Newtonsoft.Json;
using static FulfillServiceClient.FulfillResponse;
using MemberSerialization = Newtonsoft.Json.MemberSerialization;

namespace OfferServiceClient
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Offer
    {
        [JsonProperty("product_id")]
        public string ProductId { get; set; }
        /// <summary>
        /// Bundle comes from the static import of FulfillResponse, and this key holds a nested
        /// object of that type.
        /// </summary>
        [JsonProperty("fulfill_response")]
        public Bundle FulfillResponse { get; set; }
        [JsonProperty("offer_def")]
        public long OfferDefId { get; set; }
        [JsonProperty("available_until")]
        public DateTime AvailableUntilTime { get; set; }
        [JsonProperty("price_tier")]
        public string PriceTier { get; set; }

        public override string ToString()
        {
            // Default values are included, so zero and null fields show up in the indented dump.
            // Used for readable logging of an offer.
            return JsonConvert.SerializeObject(this,new JsonSerializerSettings() {DefaultValueHandling = DefaultValueHandling.Include, Formatting = Formatting.Indented});
        }


    }
    [JsonObject(MemberSerialization.OptIn)]
    public class OfferResponse
    {
        /// <summary>
        /// Stays null when the key is absent, so callers must check it before iterating.
        /// </summary>
        [JsonProperty("available_offers")]
        public Offer[] AvailableOffers { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Include, Formatting = Formatting.Indented });
        }
    }
}
