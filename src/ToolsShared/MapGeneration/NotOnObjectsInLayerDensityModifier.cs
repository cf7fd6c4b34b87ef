/*
 * Base for modifiers that return 0 where a tile would overlap an object in some layer and 1
 * otherwise. Init caches the maximum radius of each deco object ID in the metadata table and asks
 * the subclass for the layer. ComputeDensityMultiplierAt then queries a square around the tile
 * whose side is twice the current deco type's cached radius, and lets the subclass decide whether
 * each object found overlaps.
 */
using System.Collections.Generic;
using GameShared;
using GameShared.MapGeneration;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    public abstract class NotOnObjectsInLayerDensityModifier : IDensityModifier
    {
        protected NotOnObjectsInLayerDensityModifier()
        {
        }

        IDictionary<DataID, float> m_decoTypeRadii = new Dictionary<DataID, float>();
        IMapLayer layer;

        protected abstract IMapLayer GetLayer(DecoGenerationInputs inputs);
        protected abstract bool IsOverlapping(DecoGenerationInputs inputs, MapCoord location, float radius, IMapObject otherObject);

        public void Init(DecoGenerationInputs inputs)
        {
            // A new dictionary is made on every Init, so calling Init again does not make Add
            // throw on IDs that were already cached.
            m_decoTypeRadii = new Dictionary<DataID, float>();
            var decoMetadata = StaticDataProvider.Get<DecoObjectMetadataTable>();
            foreach (DataID decoID in decoMetadata.GetIDs())
            {
                float maxDecoObjectRadius = DecoGenUtils.GetMaxRadiusOfObjectTypes(new List<DataID> { decoID });
                m_decoTypeRadii.Add(decoID, maxDecoObjectRadius);
            }

            layer = GetLayer(inputs);
        }

        public float ComputeDensityMultiplierAt(DecoGenerationInputs inputs, MapCoord tileCoord)
        {
            if (layer == null) { return 1.0f; } // Must be generating POIs and trying to check for overlap

            // The indexer needs inputs.DecoType to be among the IDs cached in Init; otherwise it
            // throws KeyNotFoundException.
            float radius = m_decoTypeRadii[inputs.DecoType];
            // Each call fills its own search square, as parallel segments run this at the same time.
            MapRect searchArea = new MapRect(0.0f, 0.0f, 0.0f, 0.0f);
            // For example, tile (10, 10) with radius 2 gives a square with its corner at (8, 8)
            // and a size of 4 by 4.
            searchArea.X = tileCoord.x - radius;
            searchArea.Y = tileCoord.y - radius;
            searchArea.Width = radius * 2.0f;
            searchArea.Height = radius * 2.0f;

            IEnumerable<IMapObject> nearbyObjects = DecoGenUtils.GetObjectsInAreaDeferred(layer, searchArea);
            // The first overlapping object ends the search with 0, so no further objects are
            // checked.
            foreach (IMapObject nearbyObject in nearbyObjects)
            {
                if (IsOverlapping(inputs, tileCoord, radius, nearbyObject))
                {
                    return 0.0f;
                }
            }

            return 1.0f;
        }
    }
}
