/*
 * Converts between MapCoord and Unity's Vector2 and adds linear interpolation between map
 * coordinates.
 */
using GameShared.Map;
using UnityEngine;

namespace GameClient.Map
{
    public static class MapCoordExtensions
    {
        public static MapCoord ToMapCoord(this Vector2 vec)
        {
            return new MapCoord(vec.x, vec.y);
        }

        public static Vector2 ToVector2(this MapCoord coord)
        {
            return new Vector2(coord.x, coord.y);
        }

        /// <summary>
        /// t is not clamped: t = 0 gives origin, 1 gives destination, and values outside 0..1
        /// extrapolate. Example: origin (0,0), destination (10,4) and t = 0.25 give (2.5,1).
        /// </summary>
        public static MapCoord Lerp(this MapCoord origin, MapCoord destination, float t)
        {
            return new MapCoord(destination.x * t + (1f - t) * origin.x, destination.y * t + (1f - t) * origin.y);
        }
    }
}
