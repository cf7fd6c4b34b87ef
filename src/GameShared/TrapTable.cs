/*
 * Stores trap definitions, imports sound associations and trap power alongside them, and looks up
 * a trap's tier.
 */
using System;
using Newtonsoft.Json;

using GameShared.Combat;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraImporters(new[] { typeof(SoundAssociationTable), typeof(TrapPowerTable)})]    
    public class TrapTable : StaticDataObjectTable<TrapDef>, IAssetBundleManifestGenerator
    {
        public int GetTierForUnitID(DataID trapID)
        {
            TrapDef def;
            // An unknown trap ID throws instead of returning a default tier.
            if (!TryGet(trapID, out def))
            {
                throw new Exception("Error: no trap found for " + trapID.ToString());
            }

            return def.Tier;
        }
    }
}
