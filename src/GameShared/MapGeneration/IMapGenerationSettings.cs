/*
 * Looks up a layer's settings object by its settings interface type.
 */
namespace GameShared.MapGeneration
{
    public interface IMapGenerationSettings
    {
        T GetLayerSettings<T>() where T : class, IMapLayerGenerationSettings;
    }
}
