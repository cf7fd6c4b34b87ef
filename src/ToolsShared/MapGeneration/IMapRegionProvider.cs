/*
 * Answers region membership through promises on a scheduler, for one tile or as a boolean grid
 * over a rectangle.
 */
using GameShared.Map;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace ToolsShared.MapGeneration
{
    public interface IMapRegionProvider
    {
        IPromise<bool> IsInRegionDeferred(ITaskScheduler scheduler, MapCoord coord);
        IPromise<bool[,]> AreTilesInRegionDeferred(ITaskScheduler scheduler, MapRect rect);
    }
}
