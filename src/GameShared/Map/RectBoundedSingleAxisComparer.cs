/*
 * Orders bounded objects by one edge value chosen by axis and bound; for example, X with Upper
 * compares MaxX.
 */
namespace GameShared.Map
{
  using System.Collections.Generic;

  public class RectBoundedSingleAxisComparer<T> : IComparer<T> where T : IRectBounded
  {
    Axis m_axis;
    Bound m_bound;

    public RectBoundedSingleAxisComparer(Axis axis, Bound bound)
    {
      m_axis = axis;
      m_bound = bound;
    }

    public int Compare(T lhs, T rhs)
    {
      return lhs.GetAxisBound(m_bound, m_axis).CompareTo(rhs.GetAxisBound(m_bound, m_axis));
    }
  }
}
