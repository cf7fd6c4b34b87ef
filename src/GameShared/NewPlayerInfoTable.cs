/*
 * Keyed table of new-player starting setups that relies on the generic table's import and
 * verification.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class NewPlayerInfoTable : StaticDataObjectTable<NewPlayerInfo>
    {
    }
}
