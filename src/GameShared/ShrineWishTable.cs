/*
 * Keyed collection of ShrineWish rows with no behavior beyond the base table.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ShrineWishTable : StaticDataObjectTable<ShrineWish>
    {
    }
}
