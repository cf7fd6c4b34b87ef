/*
 * Keeps a disk-backed queue of analytics events so they survive until a caller marks them
 * completed, and recycles the event objects that pass through it. Callers turn raw event data into
 * a wrapper with a fresh id via AddEventToCache, read pending wrappers back with GetCachedEvents,
 * and finish each one with EventCompleted, which removes it from the cache and puts the wrapper
 * back in the pool. EventData and wrapper objects come from two static lists shared by every
 * caller: a Create method takes the first pooled object or builds a new one, and ReturnToPool
 * clears an object and adds it back.
 */
using System;
using System.IO;
using System.Collections.Generic;

public static class EventCachingUtils
{
    private const string CurrentVersion = "1";
    private const int TableRowCountLimit = 50;

    /// <summary>
    /// The cache file sits in Unity's persistent data folder and is named after CurrentVersion, so
    /// with "1" it is EventCache_1.bytes; changing the version makes the cache open a different
    /// file and leaves the old one unread.
    /// </summary>
    private static readonly GameClient.EventCache cache = new GameClient.EventCache(Path.Combine(UnityEngine.Application.persistentDataPath, "EventCache_" + CurrentVersion + ".bytes"));
    private static List<GameClient.EventData> eventDataPool = new List<GameClient.EventData>();
    private static List<GameClient.CachedEventWrapper> wrapperPool = new List<GameClient.CachedEventWrapper>();

    public static GameClient.EventData CreateEventDataFromPool(string name, long fingerprint, byte[] data)
    {
        // A reused object comes back with null fields from ReturnToPool, so all three fields are
        // set here.
        GameClient.EventData eventData = CreateEventDataFromPool();
        eventData.data = data;
        eventData.fingerprint = fingerprint;
        eventData.name = name;
        return eventData;
    }

    public static GameClient.EventData CreateEventDataFromPool()
    {
        if (eventDataPool.Count == 0)
        {
            return new GameClient.EventData();
        }

        GameClient.EventData retv = eventDataPool[0];
        eventDataPool.RemoveAt(0);
        return retv;
    }

    /// <summary>
    /// The ref parameter lets the caller's variable be set to null, so the caller cannot keep using
    /// an object that the pool may hand out again.
    /// </summary>
    public static void ReturnToPool(ref GameClient.EventData eventData)
    {
        eventData.name = null;
        eventData.fingerprint = 0;
        eventData.data = null;
        eventDataPool.Add(eventData);
        eventData = null;
    }

    public static GameClient.CachedEventWrapper CreateCachedEventWrapperFromPool(GameClient.EventData eventToWrap)
    {
        return CreateCachedEventWrapperFromPool(eventToWrap, Guid.NewGuid());
    }

    public static GameClient.CachedEventWrapper CreateCachedEventWrapperFromPool(GameClient.EventData eventToWrap, Guid id)
    {
        if (wrapperPool.Count == 0)
        {
            // On an empty pool the wrapper is built from the event's fields; otherwise the pooled
            // wrapper is refilled below with the same values.
            return new GameClient.CachedEventWrapper(eventToWrap.fingerprint, eventToWrap.name, eventToWrap.data, (SafeGuid)id);
        }

        GameClient.CachedEventWrapper wrapper = wrapperPool[0];
        wrapperPool.RemoveAt(0);

        wrapper.Guid = (SafeGuid)id;
        wrapper.Name = eventToWrap.name;
        wrapper.Data = eventToWrap.data;
        wrapper.Fingerprint = eventToWrap.fingerprint;

        return wrapper;
    }

    public static void ReturnToPool(ref GameClient.CachedEventWrapper eventToReturn)
    {
        eventToReturn.Fingerprint = 0;
        eventToReturn.Id = null;
        eventToReturn.Name = null;
        eventToReturn.Data = null;
        wrapperPool.Add(eventToReturn);
        eventToReturn = null;
    }

    /// <summary>
    /// Null in gives null out; otherwise the name, fingerprint and the same data array are copied
    /// into a pooled EventData that the caller should later return.
    /// </summary>
    public static GameClient.EventData WrappedEventDataFromPool(this GameClient.CachedEventWrapper cachedEvent)
    {
        if (cachedEvent == null)
        {
            return null;
        }
        return EventCachingUtils.CreateEventDataFromPool(cachedEvent.Name, cachedEvent.Fingerprint, cachedEvent.Data);
    }

    public static long GetNumberOfCachedEvents()
    {
        return cache.GetNumberOfCachedEvents();
    }

    public static bool EventCompleted(ref GameClient.CachedEventWrapper consumedEvent)
    {
        // The wrapper goes back to the pool whatever the cache reports, so after this call the
        // caller's reference is null even when the result is false.
        bool result = cache.EventCompleted(consumedEvent);
        ReturnToPool(ref consumedEvent);
        return result;
    }

    public static bool EventCompleted(Guid eventId)
    {
        // Format "N" gives the 32 hex digits with no hyphens, which is the string form the id
        // lookup below is given.
        return EventCompleted(eventId.ToString("N"));
    }

    public static bool EventCompleted(string eventId)
    {
        GameClient.CachedEventWrapper evt;
        if (cache.TryGetEventById(eventId, out evt))
        {
            return EventCompleted(ref evt);
        }

        return false;
    }

    public static IEnumerable<GameClient.CachedEventWrapper> GetCachedEvents()
    {
        return cache.GetCachedEvents();
    }

    public static void AddEventToCache(GameClient.EventData newEvent)
    {
        // The incoming EventData is not returned to the pool here; the caller still owns it.
        cache.AddEventToCache(CreateCachedEventWrapperFromPool(newEvent));
    }
}
