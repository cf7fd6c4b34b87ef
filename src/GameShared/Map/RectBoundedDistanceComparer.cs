/*
 * Orders bounded objects by the squared distance from a fixed point to the center of each object's
 * bounds. The same file adds extensions that read a corner or one axis bound through an object's
 * Extents.
 */
namespace GameShared.Map
{
  using System.Collections.Generic;

  public class RectBoundedDistanceComparer<T> : IComparer<T> where T : IRectBounded
  {
    MapCoord m_centerPoint;

    public RectBoundedDistanceComparer(MapCoord centerPoint)
    {
      m_centerPoint = centerPoint;
    }

    /// <summary>
    /// Squared distances keep the same order as true distances, so no root is needed. Equal
    /// distances return 0, so ties keep no defined order.
    /// </summary>
    public int Compare(T lhs, T rhs)
    {
      float lhsDist = m_centerPoint.GetDistSquared(lhs.Extents.Center);
      float rhsDist = m_centerPoint.GetDistSquared(rhs.Extents.Center);
      return lhsDist.CompareTo(rhsDist);
    }
  }

  public static class RectBoundedExtensions
  {
    public static MapCoord GetBound(this IRectBounded rectObject, Bound bound)
    {
      return MapRectExtensions.GetBound(rectObject.Extents, bound);
    }

    public static float GetAxisBound(this IRectBounded rectObject, Bound bound, Axis axis)
    {
      return MapRectExtensions.GetAxisBound(rectObject.Extents, bound, axis);
    }
  }
}
