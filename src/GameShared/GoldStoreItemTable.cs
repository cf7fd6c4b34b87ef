/*
 * Holds GoldStoreItem rows keyed in the base table and exposes all of them for enumeration.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GoldStoreItemTable : StaticDataObjectTable<GoldStoreItem>
    {
        public IEnumerable<GoldStoreItem> GetEntries()
        {
            return Objects.Values;
        }
    }
}
