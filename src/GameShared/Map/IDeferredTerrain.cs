/*
 * Returns terrain types at a coordinate or across a rectangle through promises, within MinCoords
 * and MaxCoords.
 */
using Turbine.Threading.Deferrable;

namespace GameShared.Map
{
    public interface IDeferredTerrain
    {
        IPromise<TerrainType> GetTerrainDeferred( MapCoord coord );

        IPromise<TerrainType[,]> GetTerrainInAreaDeferred( MapRect rect );

        MapCoord MinCoords { get; }

        MapCoord MaxCoords { get; }
    }
}
