/*
 * Supplies a promised two-dimensional grid of float modifiers covering a map rectangle.
 */
using GameShared.Map;
using Turbine.Threading.Deferrable;

namespace ToolsShared.MapGeneration
{
    public interface IPostProcessValueModifier
    {
        IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs);
    }
}
