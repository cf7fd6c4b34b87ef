/*
 * Static lookups into static-data tables keyed by DataID: epicenter metadata, map-object
 * population settings, and an epicenter's center coordinate. The Try methods fetch their table
 * from StaticDataProvider on each call and report absence through their return value. FindLocation
 * turns a missing entry into an exception instead.
 */
using GameShared;
using GameShared.Map;

namespace GameClient.MapGeneration
{
    /// <summary>
    /// Naive-ish wrappers around selecting specific objects from their respective tables.
    /// </summary>
    public class EpicenterReportUtils
    {
        public static bool TryGetMetadata(DataID epicenterID, out DynamicNodeEpicenterMetadata result)
        {
            DynamicNodeEpicenterMetadataTable metadataTable = StaticDataProvider.Get<DynamicNodeEpicenterMetadataTable>();
            return metadataTable.TryGet(epicenterID, out result);
        }

        public static bool TryGetPopulationSettings(DataID mapObject, out DynamicMapPopulationSettings result)
        {
            DynamicMapPopulationSettingsTable populationTable = StaticDataProvider.Get<DynamicMapPopulationSettingsTable>();
            return populationTable.TryGet(mapObject, out result);
        }

        /// <summary>
        /// Throws ArgumentException naming the ID when no metadata exists, rather than returning a
        /// default coordinate.
        /// </summary>
        public static MapCoord FindLocation(DataID epicenterID)
        {
            DynamicNodeEpicenterMetadata metadata;
            if (!TryGetMetadata(epicenterID, out metadata))
            {
                throw new System.ArgumentException(string.Format("Error: no epicenter data: {0}", epicenterID));
            }

            return metadata.CenterCoord;
        }
    }
}
