/*
 * Keyed table of store offers; fallback offers look up their offer IDs here during verification.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class OfferTable : StaticDataObjectTable<StoreOffer>
    {
    }
}
