/*
 * Serves a map layer's terrain as tiles held in fixed-size chunks, which load asynchronously
 * through a delegated-unload cache. Callers first load the chunks covering a rectangle with
 * LoadDeferred, then read tiles on the task scheduler from whichever chunks are cached; the
 * terrain queries build on that pair. The cache is the shared state: every access locks it, and
 * the constructor hands it GetChunksToUnload so chunks outside AreaOfInterest can be dropped.
 * Chunks are keyed by their origin, which is the coordinate floored to a multiple of the chunk
 * size.
 */
using System.Collections.Generic;
using System.Linq;
using Turbine.Threading.Deferrable;
using System;
using Turbine.Threading.Tasks;
using Dbg = System.Diagnostics;

namespace GameShared.Map
{
    public class TerrainMapLayer : IMapLayer, IChunkable<TerrainChunk>, IDeferredTerrain, ILayeredMapWithAoi
    {
        public MapRect Extents { get { return m_extents; } }
        public MapCoord MaxCoords { get { return m_metadata.MaxCoords; } }
        public MapCoord MinCoords { get { return m_extents.Min; } }
        /// <summary>
        /// The lock is taken on the first MoveNext and held until enumeration ends or the
        /// enumerator is disposed, so callers must finish or dispose it on the same thread.
        /// </summary>
        internal IEnumerable<MapCoord> LoadedChunkCoords
        {
            get
            {
                lock(m_chunkCache)
                    foreach(KeyValuePair<MapCoord, TerrainChunk> pair in m_chunkCache.GetAllCachedEntries())
                        yield return pair.Key;
            }
        }
        private MapRect m_extents;
        public Func<MapRect> AreaOfInterest { get; set; }

        private IDelegatedUnloadCache<MapCoord, TerrainChunk> m_chunkCache;
        
        protected ByteAtlasMapLayerMetadata m_metadata;
        protected ITaskScheduler m_scheduler;
        
        public TerrainMapLayer(ByteAtlasMapLayerMetadata layerMetadata, ITaskScheduler scheduler, IDelegatedUnloadCache<MapCoord, TerrainChunk> chunkCache)
        {
            m_metadata = layerMetadata;
            UpdateExtents();
            m_scheduler = scheduler;
            m_chunkCache = chunkCache;
            // With this delegate registered, the cache asks this layer which chunk origins to
            // drop.
            m_chunkCache.SetUnloadDelegate(GetChunksToUnload);
        }

        private void UpdateExtents()
        {
            // MaxCoords is the last cell, inclusive, so one is added: MaxCoords (99, 49) gives
            // extents from (0, 0) to (100, 50).
            m_extents = MapRect.MinMaxRect(new MapCoord(0f, 0f), m_metadata.MaxCoords + new MapCoord(1f, 1f));
        }

        #region IChunkable<TerrainChunk> Members

        public IPromise<TerrainChunk> GetChunkAt(MapCoord coord)
        {
            return LoadChunkDeferred(GetChunkOrigin(coord));
        }

        public MapCoord GetChunkSize()
        {
            return m_metadata.ChunkSize;
        }

        public int GetNumChunksTall()
        {
            // Counts cells as MaxCoords.y + 1 and rounds up: with MaxCoords.y 99 and chunk height
            // 32, 100 / 32 = 3.125 gives 4 chunks.
            return (int)Math.Ceiling((double)((this.MaxCoords.y + 1f) / this.GetChunkSize().y));
        }

        public int GetNumChunksWide()
        {
            return (int)Math.Ceiling((double)((this.MaxCoords.x + 1f) / this.GetChunkSize().x));
        }

        #endregion

        #region ILayeredMap Members

        public IPromise<IEnumerable<IMapObject>> GetObjectsAtDeferred(MapCoord coord, IList<IMapObject> listToFill = null)
        {
            // An epsilon-sized rect at the coordinate selects just the one cell containing it.
            MapRect rectAt = new MapRect(coord, MapCoordUtils.Epsilon, MapCoordUtils.Epsilon);
            return GetObjectsInAreaDeferred(rectAt, listToFill);
        }

        /// <summary>
        /// Capacity is the rounded-up cell count, so a 2.5 by 3 rect reserves 9 slots; a list
        /// passed in is cleared, filled and returned as the result.
        /// </summary>
        public IPromise<IEnumerable<IMapObject>> GetObjectsInAreaDeferred(MapRect rect, IList<IMapObject> listToFill = null)
        {
            //we can estimate the size of the return list based on how much space this rect occupies
            if(listToFill == null)
                listToFill = new List<IMapObject>((int)(Math.Ceiling(rect.Width) * Math.Ceiling(rect.Height)));
            else
                listToFill.Clear();

            // The tile read runs on m_scheduler only once the promise for the covering chunk loads
            // completes.
            return LoadDeferred(rect)
                .Then(m_scheduler, () =>
                    {
                        return GetLoadedObjectsInArea(rect, listToFill);
                    });
        }

        public IEnumerable<IMapObject> GetLoadedObjectsInArea(MapRect rect, IList<IMapObject> listToFill)
        {
            //lock the chunk cache so we guarantee these chunks don't get unloaded while we're looping
            lock(m_chunkCache)
            {
                MapCoord prospectiveCoord = new MapCoord();
                MapCoord chunkOrigin = new MapCoord();

                // Visits integer cells from the truncated Min up to but not including Max: Min.x
                // 3.5 with MaxX 6 visits columns 3, 4 and 5.
                for(int rowIndex = (int)rect.Min.y; rowIndex < rect.MaxY; ++rowIndex)
                {
                    prospectiveCoord.y = rowIndex;
                    for(int columnIndex = (int)rect.Min.x; columnIndex < rect.MaxX; ++columnIndex)
                    {
                        prospectiveCoord.x = columnIndex;
                        GetChunkOrigin(prospectiveCoord, ref chunkOrigin);
                    
                        TerrainChunk chunk;
                        // Cells whose chunk is not cached are skipped, so the list can hold fewer
                        // tiles than cells.
                        if(!m_chunkCache.TryGetCached(chunkOrigin, out chunk))
                            continue;

                        IMapObject terrainTile = chunk.GetTile(prospectiveCoord);
                        listToFill.Add(terrainTile);
                    }
                }
                return listToFill;
            }
        }

        #endregion

        public IPromise LoadDeferred(MapRect rect)
        {
            IList<IPromise<TerrainChunk>> promises = new List<IPromise<TerrainChunk>>();

            // Requests every chunk origin from the one holding rect.Min to the one holding the
            // last whole cell inside the rect. With chunk size 16, Min (10, 0) and Max (40, 8),
            // the last cell is (39, 7), so origins x 0, 16 and 32 on row 0 are loaded.
            MapCoord chunkMinOrigin = GetChunkOrigin(rect.Min);
        
            MapCoord maxCoordRectIsComprisedOf = GetMaxIntWithinRect(rect);
            MapCoord chunkOriginForMax = GetChunkOrigin(maxCoordRectIsComprisedOf);

            MapCoord chunkSize = GetChunkSize();
            MapCoord position = new MapCoord();
            for(float y = chunkMinOrigin.y; y <= chunkOriginForMax.y; y += chunkSize.y)
            {
                position.y = y;
                for(float x = chunkMinOrigin.x; x <= chunkOriginForMax.x; x += chunkSize.x)
                {
                    position.x = x;
                    promises.Add(LoadChunkDeferred(position));
                }
            }

            // When no origin falls in range, an already-successful promise is returned instead of
            // waiting on an empty set.
            if(promises.Count == 0)
                return Promise.Success;

            //convert the list of IPromise<TerrainChunk> to IPromise
            return Deferred.WhenAll(promises)
                .Then(() => {});
        }

        #region Chunk Cache Access
        protected TerrainChunk GetLoadedChunkAt(MapCoord chunkOrigin)
        {
            lock(m_chunkCache)
            {
                TerrainChunk chunk;
                if(m_chunkCache.TryGetCached(chunkOrigin, out chunk))
                    return chunk;
                throw new InvalidOperationException("Chunk has not been loaded.");
            }
        }

        protected void SetLoadedChunkAt(MapCoord coord, TerrainChunk chunk)
        {
            lock(m_chunkCache)
            {
                //For instances when the call in SetChunkAt overrides layer's mods --
                //The cache doesn't know about the change that was made,
                //So just re-adding it will return the old value
                m_chunkCache.Remove(coord);
                m_chunkCache.Add(coord, chunk);
            }
        }
        /// <summary>
        /// The cache calls this through the delegate set in the constructor. With no AreaOfInterest
        /// nothing is unloaded; otherwise every cached chunk whose min-max rect misses the area is
        /// listed, with the area evaluated under the lock.
        /// </summary>
        protected virtual IEnumerable<MapCoord> GetChunksToUnload()
        {
            if(AreaOfInterest == null)
                return Enumerable.Empty<MapCoord>();

            var unloadList = new List<MapCoord>();
            lock(m_chunkCache)
            {
                MapRect aoi = AreaOfInterest();

                foreach(KeyValuePair<MapCoord, TerrainChunk> pair in m_chunkCache.GetAllCachedEntries())
                {
                    MapRect chunkRect = MapRect.MinMaxRect(pair.Value.MinCoords, pair.Value.MaxCoords);

                    if(!aoi.Intersects(chunkRect))
                        unloadList.Add(pair.Key);
                }
            }
            return unloadList;
        }
        #endregion
        


        #region Chunk Accessing Methods
        private IPromise<TerrainChunk> LoadChunkDeferred(MapCoord chunkOrigin)
        {
            //The cache lock is necessary so we don't try to load while we're unloading.
            lock(m_chunkCache)
                return m_chunkCache.Get(chunkOrigin);
        }
        #endregion
        #region Helpers
        private MapCoord GetMaxIntWithinRect(MapRect rect)
        {
            //Snap the rect's max within the max dimension coordinates
            //like this, because transforms on the left and bottom edges
            //are inclusive while edges on the right and top are not
            MapCoord maxCoord = new MapCoord((float)Math.Floor(rect.MaxX), (float)Math.Floor(rect.MaxY));
            // A max lying exactly on a whole number marks the start of the next cell, so step back
            // one: MaxX 40.0 gives 39 and MaxX 40.5 gives 40.
            if(rect.MaxX == maxCoord.x)
                maxCoord.x -= 1.0f;
            if(rect.MaxY == maxCoord.y)
                maxCoord.y -= 1.0f;

            return maxCoord;
        }

        protected MapCoord GetChunkOrigin(MapCoord coord)
        {
            MapCoord chunkOrigin = new MapCoord();

            GetChunkOrigin(coord, ref chunkOrigin);

            return chunkOrigin;
        }

        protected void GetChunkOrigin(MapCoord coord, ref MapCoord chunkOrigin)
        {
            MapCoord chunkSize = GetChunkSize();
            // Floors rather than truncates, so negative coordinates go to the chunk below: with
            // chunk width 16, x 37 gives 32 and x -1 gives -16.
            chunkOrigin.x = (float)Math.Floor(coord.x / chunkSize.x) * chunkSize.x;
            chunkOrigin.y = (float)Math.Floor(coord.y / chunkSize.y) * chunkSize.y;
        }

        #endregion

        #region IDeferredTerrain Members

        public IPromise<TerrainType> GetTerrainDeferred(MapCoord coord)
        {
            // Returns the type of the first tile found. The cast throws if the object is not a
            // SerializableTerrainTile, and an empty result, as when the chunk was not cached at
            // read time, throws.
            return GetObjectsAtDeferred(coord)
                .Then(m_scheduler, mapObjects =>
                    {
                        foreach(IMapObject mapObject in mapObjects)
                        {
                            SerializableTerrainTile tile = (SerializableTerrainTile)mapObject;
                            return tile.Type;
                        }
                        throw new Exception("Error: No tile found at " + coord);
                    });
        }

        public IPromise<TerrainType[,]> GetTerrainInAreaDeferred(MapRect rect)
        {
            return GetObjectsInAreaDeferred(rect, new List<IMapObject>())
                .Then(m_scheduler, objects =>
                    {
                        // The array is indexed [x, y] relative to rect.Min: with Min (10, 20), the
                        // tile at (12, 21) lands in [2, 1]. Cells with no loaded tile keep
                        // TerrainType's default value.
                        TerrainType[,] terrain = new TerrainType[(int)Math.Ceiling(rect.Width),(int)Math.Ceiling(rect.Height)];
                        foreach(IMapObject obj in objects)
                        {
                            SerializableTerrainTile tile = (SerializableTerrainTile)obj;
                            terrain[(int)(obj.Extents.Min.x - rect.Min.x), (int)(obj.Extents.Min.y - rect.Min.y)] = tile.Type;
                        }
                        return terrain;
                    });
        }

        #endregion
    }
}
