using Newtonsoft.Json;
using Turbine.TSE.ContentPipeline;

namespace GameShared
{
    /// <summary>
    /// Table of StoreOffer records keyed by DataID.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class OfferTable : StaticDataObjectTable<StoreOffer>
    {
    }
}
