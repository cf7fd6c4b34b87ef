/*
 * Caches values built from TextAssets: on a miss it loads the asset through an AssetCache,
 * deserializes its bytes and stores the result. Loaded values sit in a dictionary that is locked
 * on every access. Gets for a key that is still loading share one promise through loadPromises.
 * Each miss first evicts the keys a subclass returns from GetAssetsToUnload. Once a value is
 * stored, the TextAsset is released, so only deserialized values stay in memory.
 */
using System.Collections.Generic;
using System.IO;
using GameClient;
using GameClient.Map;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Collections;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient.Map
{
    /// <summary>
    /// This is for things that use AssetCache to load a TextAsset.
    /// The bytes of the TextAsset are turned into the generic type by the given deserializer.
    /// </summary>
    /// <typeparam name="V"></typeparam>
    public abstract class TextAssetBackedCache<K, V> : IDeferredObjectCache<K, V>
    {
        private AssetCache<TextAsset> textAssetCache;
        private IDictionary<K, V> loadedValues;
        private IDeserializer<V> deserializer;
        private IStringIDTranslator<K> assetIDTranslator;
        private IStringIDTranslator<K> bundleIDTranslator;
        private IPromiseCache<K, V> loadPromises;
        private ITaskScheduler taskScheduler;
        /// <summary>
        /// The step that reads asset.bytes runs on this Unity scheduler, while deserialization runs
        /// on taskScheduler.
        /// </summary>
        private IUnityTaskScheduler unityScheduler;

        public TextAssetBackedCache(IStringIDTranslator<K> assetIDTranslator,
                                    IStringIDTranslator<K> bundleIDTranslator,
                                    IDeserializer<V> deserializer,
                                    ITaskScheduler taskScheduler = null)
        {
            this.textAssetCache = new AssetCache<TextAsset>();
            this.loadedValues = new Dictionary<K, V>();
            this.loadPromises = new ThreadSafePromiseCache<K, V>();
            this.assetIDTranslator = assetIDTranslator;
            this.bundleIDTranslator = bundleIDTranslator;
            this.deserializer = deserializer;
            this.unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            // Without a scheduler, deserialization also runs on the Unity scheduler.
            if (taskScheduler == null)
            {
                this.taskScheduler = unityScheduler;
            }
            else
            {
                this.taskScheduler = taskScheduler;
            }
        }

        public int CurrentCount
        {
            get
            {
                lock (loadedValues)
                {
                    return loadedValues.Count;
                }
            }
        }

        public int EventualCount
        {
            // Adds stored values to loads still in flight.
            get { return CurrentCount + loadPromises.Count; }
        }

        public void Add(K key, V value)
        {
            lock (loadedValues)
            {
                // An existing value for the key is overwritten.
                loadedValues[key] = value;
            }
        }

        public IPromise<V> Get(K key)
        {
            V heldValue;
            lock (loadedValues)
            {
                if (loadedValues.TryGetValue(key, out heldValue))
                {
                    // The OnAccessed hook runs while the lock is held.
                    OnAccessed(key, heldValue);
                    return Promise.FromValue(heldValue);
                }
            }
            
            // Eviction happens only on a miss, before the new load starts.
            UnloadAssetsIfNecessary();

            string id = assetIDTranslator.Translate(key);
            string bundleId = bundleIDTranslator.Translate(key);

            MemoryStream stream = null;
            return loadPromises.Get(key, () => {
                return textAssetCache.LoadAssetDeferred(id, bundleId)
                            .ThenWaitFor(unityScheduler, (TextAsset asset) => {
                                // The stream is captured in the closure so the next step can
                                // dispose of it after deserialization.
                                stream = new MemoryStream(asset.bytes);
                                return deserializer.DeserializeDeferred(stream, taskScheduler);
                            })
                            .Then((V result) =>
                            {
                                stream.SafeDispose();
                                stream = null;

                                // Stored before OnLoaded, so the hook sees the value as cached
                                // already.
                                Add(key, result);
                                OnLoaded(key, result);

                                // The TextAsset is released once its value is stored; an unload
                                // failure is only logged.
                                textAssetCache.UnloadAssetDeferred(id).Catch(ex => {
                                    LogManager.GetLogger ("TextAssetBackedCache").Error (ex.ToString());
                                });

                                return result;
                            });
            }, true);
        }

        private void UnloadAssetsIfNecessary()
        {
            IEnumerable<K> unloadIDs = GetAssetsToUnload();
            foreach (K id in unloadIDs)
            {
                Remove(id);
            }
        }

        protected abstract IEnumerable<K> GetAssetsToUnload();

        public bool Remove(K key)
        {
            lock (loadedValues)
            {
                return loadedValues.Remove(key);
            }
        }

        public bool TryGetCached(K key, out V value)
        {
            lock (loadedValues)
            {
                return loadedValues.TryGetValue(key, out value);
            }
        }

        public IEnumerable<KeyValuePair<K, V>> GetAllCachedEntries()
        {
            // Because this is an iterator, the lock is taken when enumeration begins and held
            // until it ends or the enumerator is disposed; other threads block on the cache
            // meanwhile.
            lock (loadedValues)
            {
                foreach (var item in loadedValues)
                {
                    yield return item;
                }
            }
        }

        protected virtual void OnUnloaded(K key)
        {
        }

        protected virtual void OnLoaded(K key, V obj)
        {
        }

        protected virtual void OnAccessed(K key, V obj)
        {
        }
    }
}
