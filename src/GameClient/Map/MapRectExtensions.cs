/*
 * Converts between Unity's Rect and the shared MapRect field by field, and tests whether one
 * MapRect lies inside another.
 */
using UnityEngine;
using GameShared.Map;

namespace GameClient.Map
{
    public static class MapRectExtensions
    {
        public static MapRect ToMapRect(this Rect rect)
        {
            return new MapRect(rect.x, rect.y, rect.width, rect.height);
        }

        public static Rect ToRect(this MapRect rect)
        {
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static bool Contains(this MapRect rectA, MapRect rectB)
        {
            // Edges are inclusive: A (0,0,10,10) contains B (2,2,8,8) because 2+8 equals 10.
            return rectB.X >= rectA.X && rectB.Y >= rectA.Y && rectB.X + rectB.Width <= rectA.X + rectA.Width && rectB.Y + rectB.Height <= rectA.Y + rectA.Height;
        }
    }
}
