/*
 * Orders items by a key taken from each one, and compares the keys with a key comparer that
 * defaults to Comparer<TKey>.Default.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Collections
{

  public class SelectorComparer<TSource, TKey> : Comparer<TSource>
  {

    public Func<TSource, TKey> Selector { get; }
    public IComparer<TKey> KeyComparer { get; }

    public SelectorComparer(Func<TSource, TKey> selector) :
      this(selector, Comparer<TKey>.Default)
      { }

    public SelectorComparer(Func<TSource, TKey> selector, IComparer<TKey> keyComparer)
    {
      Guard.Argument.IsNotNull(selector, "selector");
      Guard.Argument.IsNotNull(keyComparer, "keyComparer");
      Selector = selector;
      KeyComparer = keyComparer;
    }

    public override int Compare(TSource x, TSource y)
    {
      // Selector runs on both arguments on every call, so each key is computed again each time.
      // Neither a null selector nor a null key comparer gets past the constructor.
      return KeyComparer.Compare(Selector(x), Selector(y));
    }

  }

}
