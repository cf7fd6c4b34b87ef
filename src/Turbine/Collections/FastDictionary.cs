/*
 * Fixes FastDictionaryBase's comparer type to IEqualityComparer<TKey>; its only constructor hands
 * another instance to the base.
 */
namespace Turbine.Collections
{
    public sealed class FastDictionary<TKey, TValue> : FastDictionaryBase<TKey, TValue, System.Collections.Generic.IEqualityComparer<TKey>>
    {
        public FastDictionary(FastDictionary<TKey, TValue> src) : base(src) { }
    }
}
