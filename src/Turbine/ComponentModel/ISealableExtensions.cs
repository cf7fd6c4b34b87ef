/*
 * Helpers for sealable objects. ToSealed gets a sealed instance by cloning. The Seal methods seal
 * each non-null item, key or value in place. The SafeClone methods build new dictionaries that
 * share entries already sealed and clone the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;

namespace Turbine.ComponentModel
{
	public static class ISealableExtensions
	{
		/// <summary>
		/// A sealed input comes back as is. Otherwise the input stays unsealed and a sealed clone
		/// is returned, so callers must use the result.
		/// </summary>
		public static T ToSealed<T>(this T sealable) where T : ISealable, ICloneable
		{
			if (sealable.IsSealed)
			{
				return sealable;
			}

			T clone = sealable.SafeClone();
			clone.Seal();

			return clone;
		}

		public static void SealItems<T>(this IEnumerable<T> collection) where T : ISealable
		{
			// Null entries are skipped rather than causing an exception.
			foreach (T item in collection)
			{
				if (item != null)
				{
					item.Seal();
				}
			}
		}

		public static void SealKeys<K, V>(this IDictionary<K, V> dictionary) where K : ISealable
		{
			foreach (K key in dictionary.Keys)
			{
				if (key != null)
				{
					key.Seal();
				}
			}
		}

		public static void SealValues<K, V>(this IDictionary<K, V> dictionary) where V : ISealable
		{
			foreach (V value in dictionary.Values)
			{
				if (value != null)
				{
					value.Seal();
				}
			}
		}

		public static void SealKeysAndValues<K, V>(this IDictionary<K, V> dictionary) where K : ISealable where V : ISealable
		{
			foreach (var item in dictionary)
			{
				if (item.Key != null)
				{
					item.Key.Seal();
				}

				if (item.Value != null)
				{
					item.Value.Seal();
				}
			}
		}

		/// <summary>
		/// Returns default for null and the same instance when already sealed. Otherwise it returns
		/// a Clone, which unlike ToSealed it does not seal.
		/// </summary>
		public static T SafeSealedClone<T>(this T cloneableAndSealable) where T : ICloneable, ISealable
		{
			if (cloneableAndSealable == null)
			{
				return default(T);
			}

			return cloneableAndSealable.IsSealed ? cloneableAndSealable : (T)cloneableAndSealable.Clone();
		}

		public static IEnumerable<T> SafeCloneSealableItems<T>(this IEnumerable<T> enumerable) where T : ICloneable, ISealable
		{
			// Deferred: nothing is cloned until the result is enumerated, and each enumeration
			// clones unsealed items again.
			return enumerable.Select(item => item.SafeSealedClone());
		}

		/// <summary>
		/// The copy is a new Dictionary with the default comparer, not the source's. Add throws if
		/// two resulting keys compare equal or a key is null.
		/// </summary>
		public static IDictionary<K, V> SafeCloneSealableKeys<K, V>(this IDictionary<K, V> dictionary) where K : ICloneable, ISealable
		{
			Dictionary<K, V> copy = new Dictionary<K, V>();
			foreach (KeyValuePair<K, V> entry in dictionary)
			{
				copy.Add(entry.Key.SafeSealedClone(), entry.Value);
			}

			return copy;
		}

		public static IDictionary<K, V> SafeCloneSealableValues<K, V>(this IDictionary<K, V> dictionary) where V : ICloneable, ISealable
		{
			Dictionary<K, V> copy = new Dictionary<K, V>();
			foreach (KeyValuePair<K, V> entry in dictionary)
			{
				copy.Add(entry.Key, entry.Value.SafeSealedClone());
			}

			return copy;
		}

		/// <summary>
		/// Keys are shared when sealed. Values always go through SafeClone, since V need not be
		/// sealable.
		/// </summary>
		public static IDictionary<K, V> SafeCloneSealableKeysAndValues<K, V>(this IDictionary<K, V> dictionary) where K : ICloneable, ISealable where V : ICloneable
		{
			Dictionary<K, V> copy = new Dictionary<K, V>();
			foreach (KeyValuePair<K, V> entry in dictionary)
			{
				copy.Add(entry.Key.SafeSealedClone(), entry.Value.SafeClone());
			}

			return copy;
		}

		/// <summary>
		/// The mirror case: keys always go through SafeClone, and values are shared when sealed.
		/// </summary>
		public static IDictionary<K, V> SafeCloneKeysAndSealableValues<K, V>(this IDictionary<K, V> dictionary) where K : ICloneable where V : ICloneable, ISealable
		{
			Dictionary<K, V> copy = new Dictionary<K, V>();
			foreach (KeyValuePair<K, V> entry in dictionary)
			{
				copy.Add(entry.Key.SafeClone(), entry.Value.SafeSealedClone());
			}

			return copy;
		}

		public static IDictionary<K, V> SafeCloneSealableKeysAndSealableValues<K, V>(this IDictionary<K, V> dictionary) where K : ICloneable, ISealable where V : ICloneable, ISealable
		{
			Dictionary<K, V> copy = new Dictionary<K, V>();
			foreach (KeyValuePair<K, V> entry in dictionary)
			{
				copy.Add(entry.Key.SafeSealedClone(), entry.Value.SafeSealedClone());
			}

			return copy;
		}
	}
}
