using Newtonsoft.Json;


namespace GameShared
{
    /// <summary>
    /// Monster definitions; the listed extra tables are imported along with this one.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraImporters(new []{typeof(Map.NodeToTypeTable), typeof(MonstersClientTable), typeof(SoundAssociationTable)})]
    public class MonstersTable : StaticDataObjectTable<Combat.PvEMonsterDef>, IAssetBundleManifestGenerator
    {
    }
}
