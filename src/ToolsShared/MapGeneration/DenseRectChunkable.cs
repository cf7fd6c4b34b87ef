/*
 * Splits a rectangular map extent into a fixed grid of equally sized chunk slots and maps each
 * coordinate to the slot that contains it. Init must be called first to size the grid. Derived
 * types then fill slots through SetChunk, and GetChunkAt wraps the lookup in a deferred promise.
 */
using System;
using GameShared.Map;
using Turbine;
using Turbine.Threading.Deferrable;

namespace ToolsShared.MapGeneration
{
    public class DenseRectChunkable<ChunkType> : IChunkable<ChunkType>
    {
        public MapCoord MaxCoords => new MapCoord(Extents.Max.x - 1, Extents.Max.y - 1);
        public MapRect Extents { get; private set; }
        public MapCoord MinCoords => Extents.Min;
        private int m_numChunksWide;
        private int m_numChunksTall;
        private MapCoord m_chunkSize;
        private ChunkType[,] m_chunks;

        public void Init(MapRect extents, MapCoord chunkSize)
        {
            Extents = extents;
            m_chunkSize = chunkSize;
            // Counts round up, so a partial chunk at the edge still gets a slot: Max.x 100 with
            // chunk width 32 gives 3.125, which becomes 4 chunks wide. The counts come from
            // Extents.Max, not from the extent's width.
            m_numChunksWide = (int) Math.Ceiling(Extents.Max.x / m_chunkSize.x);
            m_numChunksTall = (int) Math.Ceiling(Extents.Max.y / m_chunkSize.y);

            m_chunks = new ChunkType[m_numChunksWide, m_numChunksTall];
        }

        protected void SetChunk(int chunkX, int chunkY, ChunkType chunk)
        {
            m_chunks[chunkX, chunkY] = chunk;
        }

        public IPromise<ChunkType> GetChunkAt(MapCoord coord)
        {
            return Deferred.Start<ChunkType>(() => GetLoadedChunkAt(coord));
        }

        /// <summary>
        /// A slot that was never set holds the default value of ChunkType.
        /// </summary>
        protected ChunkType GetLoadedChunkAt(MapCoord coord)
        {
            int chunkX = GetChunkOriginX(coord);
            int chunkY = GetChunkOriginY(coord);

            return m_chunks[chunkX, chunkY];
        }

        /// <summary>
        /// Truncating division picks the slot: x = 70 with chunk width 32 gives slot 2.
        /// </summary>
        protected int GetChunkOriginX(MapCoord coord)
        {
            return (int) (coord.x / m_chunkSize.x);
        }

        protected int GetChunkOriginY(MapCoord coord)
        {
            return (int) (coord.y / m_chunkSize.y);
        }

        public MapCoord GetChunkSize()
        {
            return m_chunkSize;
        }

        public int GetNumChunksTall()
        {
            return m_numChunksTall;
        }

        public int GetNumChunksWide()
        {
            return m_numChunksWide;
        }
    }
}
