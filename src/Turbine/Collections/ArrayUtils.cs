/*
 * One shared zero-length array per element type, reused instead of allocating.
 */
namespace Turbine.Collections
{
    public static class ArrayUtils<T>
    {
        public static readonly T[] Empty = new T[0];
    }
}
