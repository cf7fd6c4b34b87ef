/*
 * Keyed collection of FTUECharacterInfo records, relying on the generic StaticDataObjectTable
 * import and lookup.
 */
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FTUECharacterInfoTable : StaticDataObjectTable<FTUECharacterInfo>
    {
    }
}
