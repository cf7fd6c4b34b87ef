/*
 * Layer settings that add the chunk size and the filename prefix and extension used for chunk
 * files.
 */
using GameShared.Map;

namespace GameShared.MapGeneration
{
    public interface IChunkableMapLayerSettings : IMapLayerGenerationSettings
    {
        string ChunkFilenamePrefix { get; }

        string ChunkFilenameExtension { get; }

        MapCoord ChunkSize { get; }
    }
}
