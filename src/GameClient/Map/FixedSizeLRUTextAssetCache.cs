/*
 * Adds least-recently-used eviction to a TextAsset-backed cache. The hooks add a key on load, mark
 * it on access and remove it on unload. GetAssetsToUnload pops keys from the front of that list
 * once the cache is full. Every hook locks the list so that updates do not interleave.
 */
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Threading.Tasks;

namespace GameClient.Map
{
	class FixedSizeLRUTextAssetCache<K, V> : TextAssetBackedCache<K, V>
	{
		private static readonly List<K> emptyList = new List<K>();

		private int maxSize;
		private int numToUnload;
		private LeastRecentlyUsedCache<K> lruCache = new LeastRecentlyUsedCache<K>();

		public FixedSizeLRUTextAssetCache(
				IStringIDTranslator<K> assetIDTranslator,
				IStringIDTranslator<K> bundleIDTranslator,
				IDeserializer<V> deserializer,
				int maxSize,
				int numToUnload = 1,
				ITaskScheduler scheduler = null
			)
			: base(assetIDTranslator, bundleIDTranslator, deserializer, scheduler)
		{
			Guard.Argument.IsGreaterThanZero(maxSize, "maxSize");
			// Capping numToUnload at maxSize keeps one eviction round from asking for more keys
			// than a full cache holds.
			Guard.Argument.IsInRange(numToUnload, 1, maxSize, "numToUnload", "numToUnload must be between 1 and max size.");

			this.maxSize = maxSize;
			this.numToUnload = numToUnload;
		}

		protected override IEnumerable<K> GetAssetsToUnload()
		{
			lock (lruCache)
			{
				// With maxSize 50 and numToUnload 5, a count of 49 returns the shared empty list
				// and a count of 50 pops five keys.
				if (EventualCount < maxSize)
					return emptyList;
				
				return lruCache.PopFirst(numToUnload);
			}
		}

		protected override void OnUnloaded(K key)
		{
			lock (lruCache)
			{
				lruCache.Remove(key);
			}
		}

		protected override void OnLoaded(K key, V obj)
		{
			lock (lruCache)
			{
				lruCache.Add(key);
			}
		}

		protected override void OnAccessed(K key, V obj)
		{
			lock (lruCache)
			{
				lruCache.Mark(key);
			}
		}
	}
}
