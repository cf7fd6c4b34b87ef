/*
 * Reads one terrain chunk from a binary stream. The header holds four floats: minX, minY, maxX and
 * maxY. A grid of two-byte tiles follows, written row by row. The first byte of each tile holds
 * the walkable bit and the terrain type; the second is an atlas index, which the terrain layer's
 * byte atlas maps to a DataID.
 */
using System;
using System.IO;
using GameClient.Map;
using GameShared;
using GameShared.Map;

namespace GameClient.Map
{
    internal class TerrainChunkDeserializer : DeferredDeserializer<TerrainChunk>
    {
        /// <summary>
        /// Taken from the terrain layer metadata when the object is constructed, so the static data
        /// must be loaded before then.
        /// </summary>
        private IDataIDAtlas<byte> atlas;

        public TerrainChunkDeserializer()
        {
            var layerMetadataTable = StaticDataProvider.Get<MapLayerMetadataTable>();
            var metaData = layerMetadataTable.GetLayerMetadata<ByteAtlasMapLayerMetadata>(MapLayerType.Terrain);
            atlas = metaData.IDAtlas;
        }

        public override TerrainChunk Deserialize(Stream input)
        {
            // Disposing the BinaryReader also closes the input stream.
            using (var reader = new BinaryReader(input))
            {
                MapRect area = ReadHeader(reader);
                // The grid counts both edges: width 15.2 gives ceil 16 plus 1, which is 17
                // columns, and width 16 also gives 17.
                int width = (int) Math.Ceiling(area.Width) + 1;
                int height = (int) Math.Ceiling(area.Height) + 1;
                SerializableTerrainTile[,] tiles = new SerializableTerrainTile[width,height];
                // The y loop is outside, so the stream order is row by row; swapping the loops
                // would misread every chunk whose width and height differ.
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        SerializableTerrainTile tile = ReadTile(reader);
                        tiles[x, y] = tile;
                    }
                }

                return new TerrainChunk(area, tiles);
            }
        }

        private MapRect ReadHeader(BinaryReader reader)
        {
            float minX = reader.ReadSingle();
            float minY = reader.ReadSingle();
            float maxX = reader.ReadSingle();
            float maxY = reader.ReadSingle();

            // The header stores maxima, not sizes, so sizes are taken as differences.
            return new MapRect(minX, minY, maxX - minX, maxY - minY);
        }

        private SerializableTerrainTile ReadTile(BinaryReader reader)
        {
            byte header = reader.ReadByte();
            // Bit 0 is the walkable flag, and the remaining seven bits are the terrain type;
            // header 0x07 gives walkable true and type value 3.
            int walkableFlag = (header & 1);
            bool walkable = (walkableFlag == 1);
            int terrainTypeFlags = (header >> 1);
            var terrainType = (TerrainType) terrainTypeFlags;

            var displayTile = ReadDisplayTile(reader);
            return new SerializableTerrainTile(terrainType, displayTile, walkable);
        }

        private TerrainDisplayTile ReadDisplayTile(BinaryReader reader)
        {
            byte atlasID = reader.ReadByte();

            DataID dataID;
            if (!atlas.TryGetDIDByAtlasID(atlasID, out dataID))
            {
                // One unmapped atlas byte throws and fails the whole chunk.
                throw new InvalidOperationException(string.Format("No DataID Found for Atlas ID: {0}", atlasID));
            }

            return new TerrainDisplayTile(dataID);
        }
    }
}
