/*
 * Defines an axis-aligned float rectangle stored as a minimum corner (x, y) plus width and height.
 * Max, MaxX, MaxY and Center are computed from those four values. It offers exact equality and
 * intersection and containment tests, plus in-place shift, growth and clamping. Extension methods
 * compute bounds, margin, area, overlap and intersection, which are the measures an R*-tree uses
 * to choose and split nodes. Extents returns the rectangle itself, so a MapRect can be stored
 * where an IRectBounded is expected.
 */
namespace GameShared.Map
{
  using Newtonsoft.Json;
  using System;
  
  /// <summary>
  /// JSON uses only Position, Width and Height, so the minimum corner and size are enough to
  /// rebuild the rectangle.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  [JsonConverter(typeof(MapRectJsonConverter))]
  public struct MapRect : IEquatable<MapRect>, IRectBounded
  {
    float x;
    float y;
    float width;
    float height;
  
    public MapRect(float x, float y, float width, float height)
    {
      this.x = x;
      this.y = y;
      this.width = width;
      this.height = height;
    }

    public MapRect(MapCoord position, float width, float height)
    {
      this.x = position.x;
      this.y = position.y;
      this.width = width;
      this.height = height;
    }

    public MapRect(MapRect source)
    {
      this.x = source.x;
      this.y = source.y;
      this.width = source.width;
      this.height = source.height;
    }

    public float X
    {
      get { return this.x; }
      set { this.x = value; }
    }

    public float Y
    {
      get { return this.y; }
      set { this.y = value; }
    }

    public float MaxX
    {
      get { return this.x + this.width; }
    }

    public float MaxY
    {
      get { return this.y + this.height; }
    }

    [JsonProperty] 
    public MapCoord Position
    {
      get { return this.Min; }
      set { this.X = value.x; this.Y = value.y; }
    }

    [JsonProperty]
    public float Width
    {
      get { return this.width; }
      set { this.width = value; }
    }

    [JsonProperty]
    public float Height
    {
      get { return this.height; }
      set { this.height = value; }
    }

    public MapCoord Center
    {
      get { return new MapCoord(this.x + (this.width / 2f), this.y + (this.height / 2f)); }
    }

    public MapCoord Max
    {
      get { return new MapCoord(this.x + this.width, this.y + this.height); }
    }

    public MapCoord Min
    {
      get { return new MapCoord(this.x, this.y); }
    }

    public MapRect Extents
    {
      get { return this; }
    }

    public static MapRect MinMaxRect(MapCoord minCoord, MapCoord maxCoord)
    {
      float width = maxCoord.x - minCoord.x;
      float height = maxCoord.y - minCoord.y;
      return new MapRect(minCoord, width, height);
    }

    public bool Equals(MapRect other)
    {
      return this == other;
    }

    /// <summary>
    /// Exact float comparison of all four fields, with no tolerance, unlike MapCoord.
    /// </summary>
    public static bool operator ==(MapRect lhs, MapRect rhs)
    {
      return (
        lhs.x == rhs.x &&
        lhs.y == rhs.y &&
        lhs.width == rhs.width &&
        lhs.height == rhs.height
      );
    }

    public static bool operator !=(MapRect lhs, MapRect rhs)
    {
      return !(lhs == rhs);
    }

    public override bool Equals(object obj)
    {
      return (
        obj is MapRect &&
        this == (MapRect)obj
      );
    }

    public override int GetHashCode()
    {
      return (
        this.x.GetHashCode() ^
        this.y.GetHashCode() ^
        this.width.GetHashCode() ^
        this.height.GetHashCode()
      );
    }

    public override string ToString()
    {
      // Formats with the current culture, unlike MapCoord.ToString.
      return string.Format("(x:{0}, y:{1}, width:{2}, height:{3})", this.x, this.y, this.width, this.height);
    }
 
    /// <summary>
    /// Edges that touch count as intersecting. For example, (0,0,1,1) and (1,0,1,1) intersect,
    /// because 1 &lt; 1 is false.
    /// </summary>
    public bool Intersects(MapRect rhs)
    {
      return !(
        (this.x + this.width) < rhs.x ||
        this.x > (rhs.x + rhs.width) ||
        (this.y + this.height) < rhs.y ||
        this.y > (rhs.y + rhs.height)
      );
    }

    /// <summary>
    /// maxMargin lets rhs reach past each edge by that amount and still count as contained.
    /// </summary>
    public bool Contains(MapRect rhs, float maxMargin = float.Epsilon)
    {
      return (
          rhs.x >= (this.x - maxMargin) &&
          (rhs.x + rhs.width) <= (this.x + this.width + maxMargin) &&
          rhs.y >= (this.y - maxMargin) &&
          (rhs.y + rhs.height) <= (this.y + this.height + maxMargin)
      );
    }

    /// <summary>
    /// Shift and the other mutating methods change this struct value, so calling them on a copy,
    /// such as one returned by a property, leaves the original unchanged.
    /// </summary>
    public void Shift(float xOffset, float yOffset)
    {
      this.X += xOffset;
      this.Y += yOffset;
    }

    /// <summary>
    /// Shifts by half the growth first so the center stays put. For example, (0,0,10,10) grown by 4
    /// and 2 becomes (-2,-1,14,12).
    /// </summary>
    public void ExpandCentered(float xExpansion, float yExpansion)
    {
      this.Shift(-xExpansion / 2, -yExpansion / 2);
      this.Width += xExpansion;
      this.Height += yExpansion;
    }

    public void ExpandToInclude(MapRect other)
    {
      float minX = Math.Min(other.x, this.x);
      float minY = Math.Min(other.y, this.y);
      float maxX = Math.Max(this.x + this.width, other.x + other.width);
      float maxY = Math.Max(this.y + this.height, other.y + other.height);
      this.x = minX;
      this.y = minY;
      this.width = maxX - minX;
      this.height = maxY - minY;
    }

    /// <summary>
    /// The width and height are computed from the old X and Y before those are replaced; swapping
    /// the order would break the result. For example, (0,0,10,10) clamped to (5,2,10,4) becomes
    /// (5,2,5,4).
    /// </summary>
    public void ClampToRect(MapRect other)
    {
      float adjustedX = Math.Max(this.X, other.X);
      float adjustedY = Math.Max(this.Y, other.Y);
      this.Width = Math.Min(this.Width - (adjustedX - this.X), other.MaxX - adjustedX);
      this.Height = Math.Min(this.Height - (adjustedY - this.Y), other.MaxY - adjustedY);
      this.X = adjustedX;
      this.Y = adjustedY;
    }
  }

  public static class MapRectExtensions
  {
    public static MapCoord GetBound(this MapRect rect, Bound bound)
    {
      switch (bound)
      {
        case Bound.Lower:
          return rect.Min;
        case Bound.Upper:
          return rect.Max;
      }
      throw new NotSupportedException("Error: unknown bound: " + bound);
    }

    /// <summary>
    /// Any axis other than X is treated as Y.
    /// </summary>
    public static float GetAxisBound(this MapRect rect, Bound bound, Axis axis)
    {
      switch (bound)
      {
        case Bound.Lower:
          return axis == Axis.X ? rect.X : rect.Y;
        case Bound.Upper:
          return axis == Axis.X ? rect.MaxX : rect.MaxY;
      }
      throw new NotSupportedException("Error: unknown bound: " + bound);
    }

    /// <summary>
    /// Returns the perimeter, for example 12 for a 2 by 4 rectangle.
    /// </summary>
    public static float ComputeMargin(this MapRect rect)
    {
      return (2 * rect.Width) + (2 * rect.Height);
    }

    public static float ComputeArea(this MapRect rect)
    {
      return rect.Width * rect.Height;
    }

    /// <summary>
    /// Returns 0 when the rectangles do not overlap. For example, (0,0,4,4) and (2,1,4,4) overlap
    /// from (2,1) with width min(2,4)=2 and height min(3,4)=3, giving 6.
    /// </summary>
    public static float ComputeOverlap(this MapRect rect, MapRect other)
    {
      float overlapX = Math.Max(rect.X, other.X);
      float overlapY = Math.Max(rect.Y, other.Y);

      float overlapWidth = Math.Min(rect.MaxX - overlapX, other.MaxX - overlapX);
      float overlapHeight = Math.Min(rect.MaxY - overlapY, other.MaxY - overlapY);

      if (overlapWidth < 0 || overlapHeight < 0)
      {
        return 0;
      }

      return overlapWidth * overlapHeight;
    }

    /// <summary>
    /// Clamps the width and height to zero, so disjoint rectangles give an empty rectangle placed
    /// at the larger of the two minimum corners.
    /// </summary>
    public static MapRect ComputeIntersection(this MapRect rect, MapRect other)
    {
      float overlapX = Math.Max(rect.X, other.X);
      float overlapY = Math.Max(rect.Y, other.Y);

      float overlapWidth = Math.Max(Math.Min(rect.MaxX - overlapX, other.MaxX - overlapX), 0);
      float overlapHeight = Math.Max(Math.Min(rect.MaxY - overlapY, other.MaxY - overlapY), 0);
      return new MapRect(overlapX, overlapY, overlapWidth, overlapHeight);
    }

    /// <summary>
    /// Positive when rect has the larger area.
    /// </summary>
    public static float ComputeAreaDifference(this MapRect rect, MapRect other)
    {
      return rect.ComputeArea() - other.ComputeArea();
    }
  }
}
