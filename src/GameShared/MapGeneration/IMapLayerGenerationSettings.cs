/*
 * Base settings contract for a map layer, exposing only a file path.
 */
namespace GameShared.MapGeneration
{
    public interface IMapLayerGenerationSettings
    {
        string Filepath { get; }
    }
}
