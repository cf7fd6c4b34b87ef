/*
 * Finds the deco object nearest to a point among objects whose type ID belongs to a chosen set of
 * deco types. The constructor expands each deco type into its object IDs through the metadata
 * table and throws for an unknown type. A query reads the deco layer in a square around the point,
 * keeps the objects whose TypeID is in that expanded set, and picks the one whose extents centre
 * is closest to the point.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class NearestDecoObjectOfTypeFinder
    {
        /// <summary>
        /// Holds the object IDs of all requested deco types. Membership in this set is the only
        /// filter applied to objects.
        /// </summary>
        private HashSet<DataID> IncludedDecoPrefabs { get; set; }
        public HashSet<DataID> DecoTypes { get; private set; }

        public NearestDecoObjectOfTypeFinder(HashSet<DataID> decoTypes)
        {
            DecoTypes = decoTypes;
            InitTypeMapping(decoTypes);
        }

        private void InitTypeMapping(HashSet<DataID> decoTypes)
        {
            IncludedDecoPrefabs = new HashSet<DataID>();

            DecoObjectMetadataTable metadataTable = StaticDataProvider.Get<DecoObjectMetadataTable>();
            foreach (DataID decoType in DecoTypes)
            {
                DecoTypeMetadata metadata;
                if (!metadataTable.TryGetMetadata(decoType, out metadata))
                {
                    throw new Exception("Error: Type metadata not found: " + decoType);
                }

                foreach (DataID decoID in metadata.GetObjectIDs())
                {
                    IncludedDecoPrefabs.Add(decoID);
                }
            }
        }

        /// <summary>
        /// Returns null when nothing matching lies in the searched square. Objects are ordered by
        /// squared distance, which gives the same order as true distance without taking a square
        /// root.
        /// </summary>
        public IMapObject GetClosestRelevantObjectInArea(DecoGenerationInputs inputs, MapCoord centerCoord,
            float searchRadius)
        {
            List<IMapObject> relevantDecos =
                new List<IMapObject>(GetRelevantObjectsInArea(centerCoord, inputs, searchRadius));
            if (relevantDecos.Count == 0) return null;

            relevantDecos.Sort(new SquaredDistanceComparer(centerCoord));

            return relevantDecos[0];
        }

        class SquaredDistanceComparer : IComparer<IMapObject>
        {
            private MapCoord m_center;

            public SquaredDistanceComparer(MapCoord center)
            {
                m_center = center;
            }

            public int Compare(IMapObject x, IMapObject y)
            {
                return MapCoordUtils.GetDistSquared(m_center, x.Extents.Center)
                    .CompareTo(MapCoordUtils.GetDistSquared(m_center, y.Extents.Center));
            }
        }

        /// <summary>
        /// The square has side 2 × radius and is centred on the point: radius 5 around (10, 10)
        /// queries the rectangle from (5, 5) with width and height 10. Its corners lie radius × √2
        /// from the centre, so an object there can be returned even though it is farther away than
        /// the radius.
        /// </summary>
        private IEnumerable<IMapObject> GetRelevantObjectsInArea(MapCoord centerCoord, DecoGenerationInputs inputs,
            float searchAreaRadius)
        {
            float searchAreaDiameter = searchAreaRadius * 2;
            MapCoord searchAreaOrigin =
                new MapCoord(centerCoord.x - searchAreaRadius, centerCoord.y - searchAreaRadius);
            MapRect area = new MapRect(searchAreaOrigin, searchAreaDiameter, searchAreaDiameter);
            IEnumerable<IMapObject> objectsInArea = DecoGenUtils.GetObjectsInAreaDeferred(inputs.DecoLayer, area);

            // The set drops any object the layer query reports more than once.
            HashSet<IMapObject> relevantObjects = new HashSet<IMapObject>();
            foreach (IMapObject obj in objectsInArea)
            {
                if (IsCorrectType(obj, inputs))
                {
                    relevantObjects.Add(obj);
                }
            }
            return relevantObjects;
        }
        /// <summary>
        /// Matches the object's own TypeID against the expanded object ID set, not against the deco
        /// types themselves.
        /// </summary>
        private bool IsCorrectType(IMapObject decoObject, DecoGenerationInputs inputs)
        {
            return IncludedDecoPrefabs.Contains(decoObject.TypeID);
        }
    }
}
