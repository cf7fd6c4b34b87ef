/*
 * Places the deco objects of one deco type inside one map segment. The type's metadata names a
 * placer, which returns candidate locations. Each location gets an object ID drawn at random with
 * probability proportional to SelectionWeight, and a corner clamped to the segment, before the
 * object is added to the deco layer. Placers are registered by class name, so the metadata's
 * Placer ID must equal one of those two names.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;
using GameShared;

namespace ToolsShared.MapGeneration
{
    public class ParallelizedDecoCompositionPhase : ParallelizedDecoGenerationPhase
    {
        /// <summary>
        /// Orders object IDs by ascending SelectionWeight, read from the global deco object
        /// metadata table rather than from the type's own metadata.
        /// </summary>
        private class DecoObjectComparer : IComparer<DataID>
        {
            public int Compare(DataID lhs, DataID rhs)
            {
                DecoObjectMetadataTable metadataTable = StaticDataProvider.Get<DecoObjectMetadataTable>();

                DecoObjectMetadata lhsMetadata = metadataTable.GetObjectMetadata(lhs);
                DecoObjectMetadata rhsMetadata = metadataTable.GetObjectMetadata(rhs);
                return lhsMetadata.SelectionWeight.CompareTo(rhsMetadata.SelectionWeight);
            }
        }

        private Dictionary<DataID, IDecoPlacer> m_decoPlacers;

        public ParallelizedDecoCompositionPhase(int areaSize) : base(areaSize)
        {
            InitPlacers();
        }

        void InitPlacers()
        {
            m_decoPlacers = new Dictionary<DataID, IDecoPlacer>();
            AddPlacer(new SimpleDecoPlacer());
            AddPlacer(new PoissonDiskDecoPlacer());
        }

        void AddPlacer(IDecoPlacer placer)
        {
            // The key is the placer's runtime class name, so two placers of the same class would
            // make Add throw.
            m_decoPlacers.Add(DataID.GetOrCreate(placer.GetType().Name), placer);
        }

        protected override void RunPhaseForRect(DecoGenerationInputs inputs)
        {
            DecoTypeMetadata typeMetadata = DecoGenUtils.GetTypeMetadata(inputs);
            IDecoPlacer decoPlacer = GetDecoPlacer(typeMetadata.Placer);

            IEnumerable<MapCoord> desiredDecoLocations = decoPlacer.FindPlacesInArea(inputs);
            // The IDs are copied into a new list before sorting, which leaves whatever
            // GetObjectIDs returned untouched. The copy is sorted again for every segment.
            List<DataID> sortedObjectIDs = new List<DataID>(typeMetadata.GetObjectIDs());
            sortedObjectIDs.Sort(new DecoObjectComparer());
            float totalSelectionValue = ComputeTotalSelectionValue(sortedObjectIDs, typeMetadata);

            // Each candidate location yields exactly one object, chosen and sized independently of
            // the others.
            foreach (MapCoord loc in desiredDecoLocations)
            {
                IMapObject deco = CreateDeco(loc, inputs, totalSelectionValue, sortedObjectIDs);
                ((GeneratedRStarTreeLayer)inputs.DecoLayer).AddObject(deco);
            }
        }

        private IMapObject CreateDeco(MapCoord loc, DecoGenerationInputs inputs, float totalSelectionValue, List<DataID> objectIDs)
        {
            if (objectIDs.Count < 1) { throw new Exception("Object IDs is empty."); }
            DecoTypeMetadata typeMetadata = DecoGenUtils.GetTypeMetadata(inputs);
            // Weighted pick: t is drawn in [0, total) and each weight is subtracted in sorted
            // order until t is at most 0. With weights A = 1 and B = 3 (total 4), a draw of 0.5
            // gives t = 2; subtracting 1 leaves 1, and subtracting 3 leaves -2, so B is picked. B
            // wins for any t above 1.
            double t = totalSelectionValue * inputs.RandomGenerator.NextDouble();
            DataID id = DataID.Invalid;
            foreach (DataID thisObjectID in objectIDs)
            {
                DecoObjectMetadata metadata;
                if (!typeMetadata.TryGetMetadata(thisObjectID, out metadata))
                {
                    throw new Exception("Error: no metadata found for " + thisObjectID);
                }

                t -= metadata.SelectionWeight;
                if (t <= 0)
                {
                    id = thisObjectID;
                    break;
                }
            }

            // Covers a t that is still positive after every weight has been subtracted. The last
            // ID is used, which after the ascending sort has the largest weight.
            if (id == DataID.Invalid)
            {
                id = objectIDs[objectIDs.Count - 1];
            }

            MapCoord corner = GetCornerAndClamp(id, inputs, loc);
            return CreateObject(id, corner, typeMetadata);
        }

        private MapCoord GetCornerAndClamp(DataID objectID, DecoGenerationInputs inputs, MapCoord loc)
        {
            DecoObjectMetadata objectMetadata = DecoGenUtils.GetObjectMetadata(inputs, objectID);
            float halfWidth = objectMetadata.Width / 2.0f;
            float halfHeight = objectMetadata.Height / 2.0f;

            // Centers the object on loc, then clamps its corner so the object stays inside the
            // segment. With segment x from 0 to 100 and width 4, loc.x 1 gives a corner of 0
            // instead of -1, and loc.x 99 gives 96 instead of 97. When the object is wider than
            // the segment, Min is applied last and wins.
            float x = Math.Min(inputs.Extents.Max.x - objectMetadata.Width, Math.Max(inputs.Extents.Min.x, loc.x - halfWidth));
            float y = Math.Min(inputs.Extents.Max.y - objectMetadata.Height, Math.Max(inputs.Extents.Min.y, loc.y - halfHeight));

            return new MapCoord(x, y);
        }

        /// <summary>
        /// Builds the object's rectangle from the clamped corner and the metadata's width and
        /// height.
        /// </summary>
        private DecoObject CreateObject(DataID id, MapCoord loc, DecoTypeMetadata typeMetadata)
        {
            DecoObjectMetadata metadata;
            if (!typeMetadata.TryGetMetadata(id, out metadata))
            {
                throw new KeyNotFoundException("Error: no metadata found for " + id.ToString());
            }

            MapRect extents = new MapRect(loc, metadata.Width, metadata.Height);
            return new DecoObject(id, extents);
        }

        /// <summary>
        /// Sums the weights of all listed IDs. A missing metadata entry throws here, before any
        /// object in the segment is created.
        /// </summary>
        private float ComputeTotalSelectionValue(IEnumerable<DataID> objectIDs, DecoTypeMetadata typeMetadata)
        {
            float totalSelectionvalue = 0.0f;

            foreach (DataID thisObjectID in objectIDs)
            {
                DecoObjectMetadata metadata;
                if (!typeMetadata.TryGetMetadata(thisObjectID, out metadata))
                {
                    throw new KeyNotFoundException("Error: no metadata found for " + thisObjectID);
                }

                totalSelectionvalue += metadata.SelectionWeight;
            }

            return totalSelectionvalue;
        }

        /// <summary>
        /// Throws when the metadata names a placer that was not registered in InitPlacers.
        /// </summary>
        private IDecoPlacer GetDecoPlacer(DataID id)
        {
            IDecoPlacer placer;
            if (!m_decoPlacers.TryGetValue(id, out placer))
            {
                throw new KeyNotFoundException("Error: DecoPlacer type not found: " + id.Name);
            }
            return placer;
        }
    }
}
