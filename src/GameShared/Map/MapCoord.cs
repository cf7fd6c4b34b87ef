/*
 * Defines a 2D float point for map positions. It has equality, addition, a hash code and an
 * invariant-culture text form that the explicit string conversion reads back. Helper classes add
 * lookup of a coordinate by axis, squared distance, and building a rectangle from two corner
 * points.
 */
namespace GameShared.Map
{
  using Newtonsoft.Json;
  using System;
  using System.Globalization;
  
  [JsonConverter(typeof(MapCoordJsonConverter))]
  public struct MapCoord : IEquatable<MapCoord>, IEquatable<object>
  {
    float _x;
    float _y;

    public float x
    {
      get { return _x; }
      set { _x = value; }
    }

    public float y
    {
      get { return _y; }
      set { _y = value; }
    }

    public MapCoord(float i_x, float i_y)
    {
      this._x = i_x;
      this._y = i_y;
    }

    // Copy constructor
    public MapCoord(MapCoord i_other)
    {
      this._x = i_other._x;
      this._y = i_other._y;
    }

    public bool Equals(MapCoord i_other)
    {
      return this == i_other;
    }

    public override bool Equals(object i_obj)
    {
      return (
          i_obj is MapCoord &&
          this == (MapCoord)i_obj
      );
    }

    /// <summary>
    /// Two points are equal only when each coordinate differs by less than float.Epsilon, the
    /// smallest positive float.
    /// </summary>
    public static bool operator ==(MapCoord i_lhs, MapCoord i_rhs)
    {
      return (
          Math.Abs(i_lhs._x - i_rhs._x) < float.Epsilon &&
          Math.Abs(i_lhs._y - i_rhs._y) < float.Epsilon
      );
    }

    public static bool operator !=(MapCoord i_lhs, MapCoord i_rhs)
    {
      return !(i_lhs == i_rhs);
    }

    public static MapCoord operator +(MapCoord i_lhs, MapCoord i_rhs)
    {
        return new MapCoord(i_lhs.x + i_rhs.x, i_lhs.y + i_rhs.y);
    }

    /// <summary>
    /// XORs the hash codes of the two coordinates.
    /// </summary>
    public override int GetHashCode()
    {
      return this._x.GetHashCode() ^ this._y.GetHashCode();
    }

    public override string ToString()
    {
      // Format G9 gives enough digits for a float to parse back to the same value, and the
      // invariant culture keeps the comma separator apart from the decimal point. For example,
      // (1.5, -2) becomes "1.5, -2".
      return string.Format(CultureInfo.InvariantCulture, "{0:G9}, {1:G9}", this._x, this._y);
    }

    /// <summary>
    /// Expects "x, y" as written by ToString. Parsing uses the invariant culture, and input with
    /// fewer than two parts throws.
    /// </summary>
    public static explicit operator MapCoord(string source)
    {
      string[] coordString;
      float x, y;
      // Splitting "1.5, -2" gives "1.5" and " -2"; float.Parse accepts the leading space, and
      // parts after the second are ignored.
      coordString = source.Split(new char[] { ',' });
      x = float.Parse(coordString[0], CultureInfo.InvariantCulture);
      y = float.Parse(coordString[1], CultureInfo.InvariantCulture);
      return new MapCoord(x, y);
    }
  }

  public static class MapCoordExtensions
  {
    /// <summary>
    /// Any Axis value other than X or Y throws NotSupportedException.
    /// </summary>
    public static float GetAxis(this MapCoord coord, Axis axis)
    {
      switch (axis)
      {
        case Axis.X:
          return coord.x;
        case Axis.Y:
          return coord.y;
      }
      throw new NotSupportedException("Error: unknown axis: " + axis);
    }
  }

  public static class MapCoordUtils
  {
    public static readonly float Epsilon = 0.001f;

    // Get Distance Squared Between Two Map Coords:
    public static float GetDistSquared(this MapCoord coord, MapCoord otherCoord)
    {
      float xDistance = coord.x - otherCoord.x;
      float yDistance = coord.y - otherCoord.y;
      return (xDistance * xDistance) + (yDistance * yDistance);
    }

    // Make a Map Rect from a Pair of MapCoords
    public static MapRect MakeRectFromCoords(MapCoord pt1, MapCoord pt2)
    {
        float minX = Math.Min(pt1.x, pt2.x);
        float maxX = Math.Max(pt1.x, pt2.x);
        float minY = Math.Min(pt1.y, pt2.y);
        float maxY = Math.Max(pt1.y, pt2.y);

        float width = maxX - minX;
        float height = maxY - minY;

        return new MapRect(minX, minY, width, height);
    }
  }
}
