/*
 * Terrain layer loaded through a chunk cache that accepts replacement tiles. An add first loads
 * the tile's area. Then, on the scheduler, it swaps the loaded chunk for a GeneratedTerrainChunk
 * that wraps the same tiles, and replaces the tile there. The same conversion is applied when
 * chunks are fetched through IChunkable, which is what WriteStaticData hands to the chunk
 * serializer. Removing terrain always yields a failed promise.
 */
namespace ToolsShared.MapGeneration
{
    using System;
    using System.Collections.Generic;
    using Turbine.Threading.Deferrable;
    using Turbine.Threading.Tasks;
    using GameShared;
    using GameShared.Map;
    using GameShared.MapGeneration;

    public class ModifiableTerrainLayer : TerrainMapLayer, IModifiableMapLayer, IGeneratedMapLayer, IChunkable<GeneratedTerrainChunk>
    {
        private IStaticDataWriter<IChunkable<GeneratedTerrainChunk>> m_serializer;
        private static MapCoord[] EmptyUnloadCollection = new MapCoord[0];
        private IStaticDataWriter<MapLayerMetadata> m_metadataSerializer;

        public ModifiableTerrainLayer(ByteAtlasMapLayerMetadata layerMetadata, ITaskScheduler scheduler, IDelegatedUnloadCache<MapCoord, TerrainChunk> chunkCache, IStaticDataWriter<IChunkable<GeneratedTerrainChunk>> serializer, IStaticDataWriter<MapLayerMetadata> metadataSerializer) : base(layerMetadata, scheduler, chunkCache)
        {
            m_serializer = serializer;
            m_metadataSerializer = metadataSerializer;
        }

        public IPromise DeferredAdd(IMapObject obj)
        {
            return LoadDeferred(obj.Extents)
                .Then(m_scheduler, () => AddObjectToChunk(obj));
        }

        public IPromise DeferredRemove(IMapObject obj)
        {
            return Promise.FromException(new InvalidOperationException("Terrain should never be removed from the layer."));
        }

        public void WriteStaticData()
        {
            m_metadataSerializer.WriteStaticData(m_metadata);
            m_serializer.WriteStaticData(this);
        }

        /// <summary>
        /// No chunk is offered for unloading, so converted chunks and their replaced tiles stay in
        /// the cache.
        /// </summary>
        protected override IEnumerable<MapCoord> GetChunksToUnload()
        {
            return EmptyUnloadCollection;
        }

        private void AddObjectToChunk(IMapObject obj)
        {
            var origin = GetChunkOrigin(obj.Extents.Position);
            var chunk = GetOrCreateModifiableChunkAt(origin);
            // Anything other than a SerializableTerrainTile throws, inside the continuation that
            // follows the load.
            if (obj is SerializableTerrainTile tile)
            {
                chunk.ReplaceTerrain(tile);
            }
            else
            {
                throw new Exception("Add Failed");
            }
        }

        private GeneratedTerrainChunk GetOrCreateModifiableChunkAt(MapCoord coord)
        {
            var generic = GetLoadedChunkAt(coord);
            var modifiable = generic as GeneratedTerrainChunk;
            // The converted chunk is stored back at the same coordinate, so later edits and
            // fetches reuse it instead of wrapping it again.
            if (modifiable == null)
            {
                modifiable = new GeneratedTerrainChunk(generic, m_metadata.IDAtlas);
                SetLoadedChunkAt(coord, modifiable);
            }
            return modifiable;
        }

        IPromise<GeneratedTerrainChunk> IChunkable<GeneratedTerrainChunk>.GetChunkAt(MapCoord i_coord)
        {
            // The base load finishes first, so GetLoadedChunkAt finds the chunk before it is
            // converted.
            return GetChunkAt(i_coord).Then(chunk => GetOrCreateModifiableChunkAt(i_coord));
        }
    }
}
