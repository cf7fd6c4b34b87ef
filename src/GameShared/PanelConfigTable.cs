/*
 * Finds a panel config by its PanelType through a reverse map from panel type to object id, built
 * from Objects on the first lookup and then kept. Later changes to Objects are not reflected. A
 * duplicate panel type maps to the last id seen, and an unknown type returns null.
 */
using System.Collections.Generic;

using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PanelConfigTable : StaticDataObjectTable<PanelConfig>, IAssetBundleManifestGenerator
    {
        private Dictionary<string, long> panelTypeToConfigTable = null;
        private void BuildPanelTypeToConfigTable()
        {
            // Build the panel type to config id table
            panelTypeToConfigTable = new Dictionary<string, long>();
            foreach (var kv in Objects)
            {
                panelTypeToConfigTable[kv.Value.PanelType] = kv.Key;
            }
        }

        public PanelConfig GetPanelConfigForPanelType(string panelType)
        {
            if (panelTypeToConfigTable == null)
            {
                BuildPanelTypeToConfigTable();
            }

            long id = 0;
            if (!panelTypeToConfigTable.TryGetValue(panelType, out id))
                return null;

            return Objects[id];
        }
    }
}
