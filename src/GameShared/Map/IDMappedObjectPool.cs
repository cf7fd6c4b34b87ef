/*
 * Wraps another deferred cache and sends every lookup, add and remove straight to it. It adds
 * WriteStaticData, which writes each cached value to its own output stream: the value is
 * serialized, and the key is turned into a string name by the translator. Only entries in the
 * inner cache at the moment of the call are written.
 */
namespace GameShared.Map
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using GameShared.Serialization;
  using Turbine.Threading.Deferrable;

  public class IDMappedObjectPool<K, V> : IWritableDeferredObjectCache<K, V>
  {
    IDeferredObjectCache<K, V> cache;
    IStringIDTranslator<K> translator;
    ISerializer<V> valueSerializer;

    public IDMappedObjectPool(IDeferredObjectCache<K, V> innerCache, IStringIDTranslator<K> translator, ISerializer<V> valueSerializer)
    {
      this.cache = innerCache;
      this.translator = translator;
      this.valueSerializer = valueSerializer;
    }

    #region IObjectPool implementation

    public void Add(K id, V objToAdd)
    {
      this.cache.Add(id, objToAdd);
    }

    public bool Remove(K key)
    {
      return this.cache.Remove(key);
    }

    public IPromise<V> Get(K id)
    {
      return cache.Get(id);
    }

    public bool TryGetCached(K id, out V value)
    {
      return this.cache.TryGetCached(id, out value);
    }

    /// <summary>
    /// Turns a key into the name that is passed to the file locator when an output stream is
    /// requested.
    /// </summary>
    string Translate(K id)
    {
      return translator.Translate(id);
    }

    public IEnumerable<KeyValuePair<K, V>> GetAllCachedEntries()
    {
      return this.cache.GetAllCachedEntries();
    }

    #endregion

    #region IWritableObjectCache implementation

    /// <summary>
    /// For each cached pair, the serialized stream is copied into a stream from the locator, named
    /// by the translated key. Both using blocks dispose the two streams before the next entry
    /// starts.
    /// </summary>
    public void WriteStaticData(IFileOutputLocator locator)
    {
      foreach (var pair in cache.GetAllCachedEntries())
      {
        using (Stream outStream = valueSerializer.Serialize(pair.Value))
        using (Stream fileOutStream = locator.GetOutputStream(Translate(pair.Key)))
        {
          // A new buffer of the default output size is made for each entry and used only for this
          // copy.
          byte[] copyBuffer = new byte[SerializationExtensions.DEFAULT_OUTPUT_BUFFER_SIZE];
          outStream.CopyTo(fileOutStream, copyBuffer);
        }
      }
    }

    #endregion
  }
}
