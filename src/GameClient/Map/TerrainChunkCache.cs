/*
 * Caches deserialized terrain chunks keyed by map coordinate, loading them through the
 * text-asset-backed base cache. Before each cache-miss load, the base asks this class which
 * coordinates to evict, and the answer comes from a selector set from outside through
 * SetUnloadDelegate.
 */
using System.Collections.Generic;
using GameClient.Map;
using GameShared;
using GameShared.Map;
using Turbine.Threading.Tasks;

namespace GameClient.Map
{
    public class TerrainChunkCache : TextAssetBackedCache<MapCoord, TerrainChunk>, IDelegatedUnloadCache<MapCoord, TerrainChunk>
    {
        /// <summary>
        /// Returned when there is nothing to unload
        /// </summary>
        private static MapCoord[] EmptyUnloadCollection = new MapCoord[0];
        private CachedObjectUnloadSelector<MapCoord> unloadSelector;

        public TerrainChunkCache(IStringIDTranslator<MapCoord> idTranslator,
                                 IStringIDTranslator<MapCoord> bundleIDTranslator,
                                 IDeserializer<TerrainChunk> deserializer,
                                 ITaskScheduler taskScheduler)
            : base(idTranslator, bundleIDTranslator, deserializer, taskScheduler)
        {

        }

        public void SetUnloadDelegate(CachedObjectUnloadSelector<MapCoord> unloadSelector)
        {
            this.unloadSelector = unloadSelector;
        }

        protected override IEnumerable<MapCoord> GetAssetsToUnload()
        {
            if (unloadSelector != null)
            {
                // The base calls this on every cache miss, so the selector runs once per load
                // request.
                return unloadSelector();
            }
            // Until a selector is set, nothing is evicted.
            return EmptyUnloadCollection;
        }
    }
}
