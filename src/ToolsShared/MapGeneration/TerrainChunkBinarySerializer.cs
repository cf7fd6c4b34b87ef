/*
 * Encodes a terrain chunk into a byte stream: a header of the four bound floats, then two bytes
 * per tile, row by row from the minimum corner. Sizing, the header and the tile loop all use the
 * same inclusive bounds, so the buffer is filled exactly.
 */
namespace ToolsShared.MapGeneration
{
    using System;
    using System.IO;
    using GameShared;
    using GameShared.Serialization;
    using GameShared.Map;

    public class TerrainChunkBinarySerializer : ISerializer<GeneratedTerrainChunk>
    {
        public Stream Serialize(GeneratedTerrainChunk chunk)
        {
            var size = ComputeSerializedSize(chunk);
            var result = new byte[size];
            var minCol = (int)chunk.MinCoords.x;
            // Bounds are inclusive, with the maximums rounded up.
            var maxCol = (int)Math.Ceiling(chunk.MaxCoords.x);
            var minRow = (int)chunk.MinCoords.y;
            var maxRow = (int)Math.Ceiling(chunk.MaxCoords.y);
            var coord = new MapCoord();
            int arrayPos = 0;
            WriteHeader(chunk, ref arrayPos, result);
            for (var row = minRow; row <= maxRow; ++row)
            {
                coord.y = row;
                for (var col = minCol; col <= maxCol; ++col)
                {
                    coord.x = col;
                    var tile = chunk.GetTile(coord);
                    SerializeTile(chunk, tile, ref arrayPos, result);
                }
            }
            return new MemoryStream(result);
        }

        private void WriteHeader(TerrainChunk chunk, ref int arrayPos, byte[] result)
        {
            arrayPos = BinarySerializationUtils.PutInByteArray(chunk.MinCoords.x, result, arrayPos);
            arrayPos = BinarySerializationUtils.PutInByteArray(chunk.MinCoords.y, result, arrayPos);
            arrayPos = BinarySerializationUtils.PutInByteArray(chunk.MaxCoords.x, result, arrayPos);
            arrayPos = BinarySerializationUtils.PutInByteArray(chunk.MaxCoords.y, result, arrayPos);
        }

        private void SerializeTile(GeneratedTerrainChunk chunk, SerializableTerrainTile tile, ref int arrayPos, byte[] result)
        {
            // The type goes in the upper bits and the override flag in bit 0, so type 3 with
            // override gives 3 << 1 | 1 = 7. Only types up to 127 fit in the resulting byte.
            var terrainTypeWithOverride = ((int)tile.Type) << 1;
            terrainTypeWithOverride |= tile.IsOverride ? 1 : 0;
            arrayPos = BinarySerializationUtils.PutInByteArray((byte)terrainTypeWithOverride, result, arrayPos);

            byte atlasID;

            // Each display DID must already be registered in the chunk's atlas, or serialization
            // throws. GeneratedTerrainLayer.SetDisplayTile registers them.
            if (!chunk.IDAtlas.TryGetAtlasIDByDID(tile.DisplayTile.TileDID, out atlasID))
            {
                throw new NullReferenceException(string.Format("No ID found in atlas for ID: {0}", tile.DisplayTile.TileDID));
            }
            arrayPos = BinarySerializationUtils.PutInByteArray(atlasID, result, arrayPos);
        }

        private int ComputeSerializedSize(TerrainChunk chunk)
        {
            const int headerBytes = sizeof(float) * 4;
            var numCols = (int)Math.Ceiling(chunk.MaxCoords.x - chunk.MinCoords.x) + 1;
            var numRows = (int)Math.Ceiling(chunk.MaxCoords.y - chunk.MinCoords.y) + 1;
            const int bytesPerTile = sizeof(byte) * 2;
            // For min (0,0) and max (31,31), 32 by 32 tiles take 2048 bytes; adding the 16-byte
            // header gives 2064.
            var numBytes = bytesPerTile * numCols * numRows;
            return headerBytes + numBytes;
        }
    }
}
