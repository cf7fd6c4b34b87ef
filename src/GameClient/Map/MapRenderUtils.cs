/*
 * Static map helpers for terrain and geometry. The terrain pair asks a layer for the objects at an
 * area's center and reduces them to the tallest tile height. The geometry methods find where a
 * segment crosses rectangle edges or another segment, and whether two segments point the same way.
 */
using System;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using GameShared.Map;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameClient.Map{
	public class MapRenderUtils { 
        public MapRenderUtils()
        {
        }

		static public IPromise<float> GetMaxTerrainHeightAtCenterDeferred(MapRect area, IMapLayer terrainLayer, IList<IMapObject> temporaryTileList)
		{
			// The caller's list is reused as the buffer for the layer query, so entries from an
			// earlier call are dropped first.
			temporaryTileList.Clear();
			MapCoord coord = area.Center;

			return terrainLayer.GetObjectsAtDeferred(coord, temporaryTileList)
				.Then(listOfObjects => GetMaxTerrainHeightAtCenter(area, listOfObjects));
		}

		static public float GetMaxTerrainHeightAtCenter(MapRect area, IEnumerable<IMapObject> listOfObjects)
		{
			// Starting at zero means an empty list, or one where every tile height is negative,
			// yields 0.
			float tallestTileHeight = 0;
			float tileHeight = 0;

			var listOfObjectsAsList = listOfObjects.ToList();
			for (int tileIndex = 0; tileIndex < listOfObjectsAsList.Count; tileIndex++)
			{
				 tileHeight = TerrainTileMetadataTable.GetTileHeight(listOfObjectsAsList[tileIndex]);

				if (tileHeight > tallestTileHeight)
				{
					tallestTileHeight = tileHeight;
				}
			}
			return tallestTileHeight;
		}

		static public MapCoord? PointOnRectClosestToDest(MapRect rect, MapCoord origin, MapCoord dest)
		{
			MapCoord? intersection;
			// Only the vertical edge nearer to dest in x is tried first: the left edge (Min up to
			// MaxY) or the right edge (Max down to Min.y). A tie picks the right edge.
			if(Math.Abs(rect.Min.x - dest.x) < Math.Abs(rect.Max.x - dest.x))
			{
				intersection = LineToLineIntersection(origin, dest, rect.Min, new MapCoord(rect.Min.x, rect.MaxY));
			}
			else
			{
				intersection = LineToLineIntersection(origin, dest, rect.Max, new MapCoord(rect.MaxX, rect.Min.y));
			}

			if(intersection != null)
			{
				return intersection.Value;
			}

			// If that edge is missed, the horizontal edge nearer in y is tried the same way. Null
			// means neither chosen edge was crossed, even if some other edge is.
			if(Math.Abs(rect.Min.y - dest.y) < Math.Abs(rect.Max.y - dest.y))
			{
				intersection = LineToLineIntersection(origin, dest, rect.Min, new MapCoord(rect.MaxX, rect.Min.y));
			}
			else
			{
				intersection = LineToLineIntersection(origin, dest, rect.Max, new MapCoord(rect.Min.x, rect.Max.y));
			}

			if(intersection != null)
			{
				return intersection.Value;
			}
			return null;
		}

		static public bool LinesAreSameDirection(MapCoord originA, MapCoord destinationA, MapCoord originB, MapCoord destinationB)
		{
			Vector2 lineA = destinationA.ToVector2() - originA.ToVector2();
			Vector2 lineB = destinationB.ToVector2() - originB.ToVector2();
			// Vector2.Angle gives degrees from 0 to 180, so only lines pointing the same way pass;
			// opposite directions give 180 and return false.
			float angle = Vector2.Angle(lineA, lineB);
			return angle < Mathf.Epsilon;
		}

		/// <summary>
		/// Algorithm source: http://www.antigrain.com/research/structural_rendering_engine_for_gui/src/agg_lines.cpp
		/// </summary>
		static public MapCoord? LineToLineIntersection(MapCoord originA, MapCoord destinationA, MapCoord originB, MapCoord destinationB)
		{
			float dx = destinationA.x - originA.x;
			float ny = originB.x - destinationB.x;

			// x1..x2 is segment A's x extent; the checks below return null when B's x extent
			// cannot overlap it, and the y block repeats this.
			float x1 = (dx < 0) ? destinationA.x : originA.x;
			float x2 = (dx < 0) ? originA.x : destinationA.x;

			if(ny > 0)
			{
				if(x2 < destinationB.x || originB.x < x1)
				return null;
			}
			else
			{
				if(x2 < originB.x || destinationB.x < x1)
				return null;
			}

			float dy = destinationA.y - originA.y;
			float nx = originB.y - destinationB.y;


			float y1 = (dy < 0) ? destinationA.y : originA.y;
			float y2 = (dy < 0) ? originA.y : destinationA.y;

			if(nx > 0)
			{
				if(y2 < destinationB.y || originB.y < y1)
				return null;
			}
			else
			{
				if(y2 < originB.y || destinationB.y < y1)
				return null;
			}

			// d is zero for parallel or collinear segments, and no single crossing point is
			// returned then.
			float d = (dy * ny) - (dx * nx);

			if(d == 0f)
			{
				return null;
			}

			float B1 = originA.x - originB.x;
			float A1 = originA.y - originB.y;

			// u0/d and u1/d are the positions along A and B, each kept within 0..1 by testing the
			// numerators, with the bounds flipped when d is negative. Example: A (0,0)-(2,2) and B
			// (0,2)-(2,0) give d=-8, u0=-4, u1=-4, point (1,1).
			float u0 = (nx * B1) - (ny * A1);

			if(d > 0)
			{
				if(u0 < 0 || u0 > d)
				return null;
			}
			else
			{
				if(u0 > 0 || u0 < d)
				return null;
			}

			float u1 = (dx * A1) - (dy * B1);

			if(d > 0)
			{
				if(u1 < 0 || u1 > d)
				return null;
			}
			else
			{
				if(u1 > 0 || u1 < d)
				return null;
			}

			return new MapCoord(originA.x + (u0*dx)/d, originA.y + (u0*dy)/d);
		}
						
	}
}
