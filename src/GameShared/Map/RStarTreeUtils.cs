/*
 * Computes the rectangle enclosing a range of bounded items, which tree nodes use to recalculate
 * their own bounds and to score candidate splits.
 */
using System;
using System.Collections.Generic;

namespace GameShared.Map
{
    internal class RStarTreeUtils
    {
        public static MapRect GetBounds<T>(IList<T> nodes, int startIndex = 0, int maxIndex = -1) where T : IRectBounded
        {
            // An empty list returns a default rectangle.
            if (nodes.Count == 0) { return new MapRect(); }

            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;

            // A maxIndex of -1 means the end of the list, so GetBounds(list, k) covers items k
            // through Count-1.
            if (maxIndex == -1) { maxIndex = nodes.Count; }

            for (int i = startIndex; i < maxIndex; i++)
            {
                MapRect rect = nodes[i].Extents;

                minX = Math.Min(rect.X, minX);
                maxX = Math.Max(rect.MaxX, maxX);

                minY = Math.Min(rect.Y, minY);
                maxY = Math.Max(rect.MaxY, maxY);
            }

            return new MapRect(minX, minY, maxX - minX, maxY - minY);
        }
    }
}
