/*
 * Keyed table of PropertyModder rows, exempt from DataID removal validation.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [ExcludeFromDataIDRemovalValidation]
    public class PropertyModderTable : StaticDataObjectTable<PropertyModder>
    {
    }
}
