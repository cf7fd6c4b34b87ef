/*
 * Keyed collection of TroopTrait records built by the shared static data table.
 */
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TroopTraitsTable : StaticDataObjectTable<TroopTrait>
    {
    }
}
