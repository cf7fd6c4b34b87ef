/*
 * Read-only terrain access: a tile pairs a terrain type with a display tile, and ITerrain answers
 * per coordinate within its bounds.
 */
namespace GameShared.Map
{
    public interface ITerrainTile
    {
        TerrainType Type { get; }
        TerrainDisplayTile DisplayTile { get; }
    }

    public interface ITerrain
    {
        MapCoord MinCoords { get; }

        MapCoord MaxCoords { get; }

        TerrainType GetTerrain(MapCoord coord);
    }
}
