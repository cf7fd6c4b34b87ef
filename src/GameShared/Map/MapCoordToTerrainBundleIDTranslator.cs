namespace GameShared.Map
{
    /// <summary>
    /// Translates all terrain chunk IDs to the same bundle since all terrain
    /// chunks exist in one bundle.
    /// </summary>
    public class MapCoordToTerrainBundleIDTranslator : IStringIDTranslator<MapCoord>
    {
        /// <summary>
        /// The coordinate is ignored; every terrain chunk maps to "terrain_chunks".
        /// </summary>
        public string Translate(MapCoord id)
        {
            return "terrain_chunks";
        }
    }
}
