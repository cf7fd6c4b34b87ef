/*
 * Generates the whole terrain layer in memory at construction. It sizes the chunk grid from the
 * map width and height, builds byte-atlas metadata, then creates every chunk from the generation
 * state. Queries read these preloaded chunks directly, or wrap the same reads in deferred
 * promises. SetDisplayTile updates a tile and also registers its display DID in the metadata
 * atlas. WriteStaticData saves the metadata and then the chunks, and chunk serialization looks up
 * display DIDs in that atlas.
 */
namespace ToolsShared.MapGeneration
{
    using System;
    using System.Collections.Generic;
    using Turbine.Threading.Deferrable;
    using GameShared;
    using GameShared.Map;
    using GameShared.MapGeneration;

    public class GeneratedTerrainLayer : DenseRectChunkable<GeneratedTerrainChunk>, IGeneratedMapLayer, IDeferredTerrain, ITerrain
    {
        private GameShared.Map.ByteAtlasMapLayerMetadata m_metadata;
        private IStaticDataWriter<IChunkable<GeneratedTerrainChunk>> m_serializer;
        private IStaticDataWriter<MapLayerMetadata> m_metadataSerializer;

        internal GeneratedTerrainLayer(IMapGenerationInputs inputs, ITerrainGenerationState state, IStaticDataWriter<IChunkable<GeneratedTerrainChunk>> serializer, IStaticDataWriter<MapLayerMetadata> metadataSerializer)
        {
            m_serializer = serializer;
            m_metadataSerializer = metadataSerializer;

            var terrainSettings = inputs.Settings.GetLayerSettings<ITerrainLayerMapGenSettings>();
            // Init must run first: it sets MaxCoords and the chunk grid that the metadata and
            // CreateChunksFromState read.
            Init(new MapRect(0, 0, inputs.GetWidth(), inputs.GetHeight()), terrainSettings.ChunkSize);

            m_metadata = new GameShared.Map.ByteAtlasMapLayerMetadata(
                MapLayerType.Terrain,
                MaxCoords,
                terrainSettings.ChunkSize,
                terrainSettings.Filepath,
                terrainSettings.ChunkFilenamePrefix,
                terrainSettings.ChunkFilenameExtension);

            // Chunks are created after the metadata because each one is given the metadata's
            // IDAtlas.
            CreateChunksFromState(inputs, state, MaxCoords);
        }

        private void CreateChunksFromState(IMapGenerationInputs inputs, ITerrainGenerationState state, MapCoord maxCoords)
        {
            var chunkSize = GetChunkSize();
            for (var row = 0; row < GetNumChunksTall(); ++row)
            {
                for (var col = 0; col < GetNumChunksWide(); ++col)
                {
                    var min = new MapCoord(col * chunkSize.x, row * chunkSize.y);
                    // The last chunk in a row or column is clipped to the map edge. With chunk
                    // size 32 and maxCoords.x 99, column 3 spans 96 to min(127, 99) = 99, so it is
                    // only four tiles wide.
                    var maxX = Math.Min(min.x + chunkSize.x - 1, maxCoords.x);
                    var maxY = Math.Min(min.y + chunkSize.y - 1, maxCoords.y);
                    var max = new MapCoord(maxX, maxY);
                    SetChunk(col, row, new GeneratedTerrainChunk(min, max, inputs, state, m_metadata.IDAtlas));
                }
            }
        }

        public void WriteStaticData()
        {
            // The metadata carries the atlas as it stands at this call, so display tiles set
            // afterwards are missing from the saved atlas.
            m_metadataSerializer.WriteStaticData(m_metadata);
            m_serializer.WriteStaticData(this);
        }

        public TerrainType GetTerrain(MapCoord coord)
        {
            // Every chunk was created in the constructor, so the loaded-chunk lookup needs no
            // prior LoadDeferred.
            var chunk = GetLoadedChunkAt(coord);
            return chunk.GetTerrain(coord);
        }

        public IPromise<TerrainType> GetTerrainDeferred(MapCoord coord)
        {
            return Deferred.Start<TerrainType>(() => GetTerrain(coord));
        }

        public IPromise<TerrainType[,]> GetTerrainInAreaDeferred(MapRect rect)
        {
            return GetObjectsInAreaDeferred(rect, null).Then(objects =>
            {
                // The result is indexed [x offset, y offset] from rect.Min. For rect min (10,4)
                // and size 3 by 2, the tile at (12,5) lands in [2,1]. Cells that no tile maps to
                // keep default(TerrainType).
                var array = new TerrainType[(int)Math.Ceiling(rect.Width), (int)Math.Ceiling(rect.Height)];
                foreach (var obj in objects)
                {
                    var tile = (SerializableTerrainTile)obj;
                    array[(int)(obj.Extents.Min.x - rect.Min.x), (int)(obj.Extents.Min.y - rect.Min.y)] = tile.Type;
                }
                return array;
            });
        }

        public void SetDisplayTile(MapCoord coord, TerrainDisplayTile tile)
        {
            var chunk = GetLoadedChunkAt(coord);
            chunk.SetDisplayTile(coord, tile);

            byte atlasID;
            // Only a DID the atlas does not yet know is registered, which keeps one atlas entry
            // per display tile.
            if (!m_metadata.IDAtlas.TryGetAtlasIDByDID(tile.TileDID, out atlasID))
            {
                m_metadata.IDAtlas.RegisterDataID(tile.TileDID);
            }
        }

		#region IMapLayer implementation
        public IPromise LoadDeferred(MapRect rect)
        {
            // No need since chunks are already loaded.
            return Promise.Success;
        }

        public IPromise<IEnumerable<IMapObject>> GetObjectsAtDeferred(MapCoord coord, IList<IMapObject> listToFill = null)
        {
            // The chunk is looked up before the deferred work starts. A supplied list is cleared
            // and returned holding just the one tile.
            TerrainChunk chunk = GetLoadedChunkAt(coord);
            return Deferred.Start<IEnumerable<IMapObject>>(() =>
            {
                if (listToFill != null)
                {
                    listToFill.Clear();
                    listToFill.Add(chunk.GetTile(coord));
                    return listToFill;
                }
                else
                {
                    return new List<IMapObject>() { chunk.GetTile(coord) };
                }
            });
        }

        public IPromise<IEnumerable<IMapObject>> GetObjectsInAreaDeferred(MapRect rect, IList<IMapObject> listToFill = null)
        {
            return Deferred.Start(() => GetLoadedObjectsInArea(rect, listToFill));
        }

        public IEnumerable<IMapObject> GetLoadedObjectsInArea(MapRect rect, IList<IMapObject> listToFill = null)
        {
            if (listToFill == null)
            {
                listToFill = new List<IMapObject>();
            }
            else
            {
                // A supplied list is emptied first, so the result replaces its previous contents.
                listToFill.Clear();
            }
            var coord = new MapCoord();
            // The requested rectangle is clamped to the layer extents. Minimums are truncated,
            // maximums are rounded up, and the loops stop before the maximum. For rect min (2.5,3)
            // and max (5.2,4) inside the extents, this gives columns 2 to 5 on row 3: four tiles,
            // added row by row.
            var minRow = (int)Math.Min(Extents.Max.y - float.Epsilon, Math.Max(Extents.Min.y, rect.Min.y));
            var minCol = (int)Math.Min(Extents.Max.x - float.Epsilon, Math.Max(Extents.Min.x, rect.Min.x));
            var maxRow = (float)Math.Min(Extents.Max.y, Math.Max(Extents.Min.y, Math.Ceiling(rect.Max.y)));
            var maxCol = (float)Math.Min(Extents.Max.x, Math.Max(Extents.Min.x, Math.Ceiling(rect.Max.x)));
            for (int row = minRow; row < maxRow; ++row)
            {
                coord.y = row;
                for (int col = minCol; col < maxCol; ++col)
                {
                    coord.x = col;
                    TerrainChunk chunk = GetLoadedChunkAt(coord);
                    IMapObject obj = chunk.GetTile(coord);
                    listToFill.Add(obj);
                }
            }
            return listToFill;
        }
		#endregion
    }
}
