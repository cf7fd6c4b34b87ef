/*
 * Inverts an ordering by calling the base comparer with its two arguments swapped.
 */
using System.Collections.Generic;

namespace Turbine.Collections
{
  public class ReverseComparer<T> : System.Collections.Generic.IComparer<T>
  {

    public static readonly ReverseComparer<T> Default = new ReverseComparer<T>();

    public IComparer<T> BaseComparer { get; }

    private ReverseComparer() :
        this(null)
    { }

    public ReverseComparer(IComparer<T> comparer)
    {
      // A null comparer falls back to Comparer<T>.Default, which is also what the static Default
      // instance uses.
      BaseComparer = comparer ?? Comparer<T>.Default;
    }

    public static ReverseComparer<T> Reverse(IComparer<T> comparer)
    {
      return new ReverseComparer<T>(comparer);
    }

    public int Compare(T x, T y)
    {
      // For example, with ints the base Compare(1, 2) is negative, so this returns a positive
      // value and sorts 2 before 1.
      return BaseComparer.Compare(y, x);
    }

  }

}
