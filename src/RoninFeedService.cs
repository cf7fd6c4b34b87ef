/*
 * Owns one instance of each of four feeds, keyed by the feed's type. Initialize and SubscribeFeeds
 * pass each call on to every feed, and SubscribeFeeds combines their subscription promises.
 * AddListener and RemoveListener send the handler to the feed registered for TFeed. Dispose
 * disposes all four feeds and clears the cached Current instance.
 */
using System;
using System.Collections.Generic;
using FeedServiceClient;
using Turbine;
using Turbine.Threading.Deferrable;

public class RoninFeedService : IInitializeService, IDisposable
{
    #region Singleton Pattern

    private static RoninFeedService current = null;
    public static RoninFeedService Current
    {
        get
        {
            if (current == null)
            {
                // The instance is fetched from the service provider once and cached; Dispose
                // clears it so the next access fetches again.
                current = ServiceProvider.Current.GetRequiredService<RoninFeedService>();
            }

            return current;
        }
    }
    #endregion

    private Dictionary<Type, Feed> feedMapping = new Dictionary<Type, Feed>();

    public RoninFeedService()
    {
        feedMapping.Add(typeof(GameClient.MapFeed), new GameClient.MapFeed());
        feedMapping.Add(typeof(GameClient.MapPersistentFeed), new GameClient.MapPersistentFeed());
        feedMapping.Add(typeof(PlayerFeed), new PlayerFeed());
        feedMapping.Add(typeof(GameClient.PlayerPersistentFeed), new GameClient.PlayerPersistentFeed());
    }

    public IPromise SubscribeFeeds()
    {
        var promises = new List<IPromise>();

        foreach (var feed in feedMapping.Values)
        {
            promises.Add(feed.SubscribeAllSubscribersDeferred());
        }

        // The feeds' subscription promises are combined into one promise for the caller to wait
        // on.
        return Deferred.WhenAll(promises);
    }

    public void Initialize()
    {
        foreach (var feed in feedMapping.Values)
        {
            feed.Initialize();
        }
    }
    #region Public API
    //Registers a listener for an event on any feed based on feed and event type
    public List<FeedEventData> AddListener<TFeed, TFeedEventData>(EventHandler<TFeedEventData> handler)
        where TFeed : Feed
        where TFeedEventData : FeedEventData
    {
        // Lookup is by exact type, so a TFeed that is not one of the four registered types throws
        // KeyNotFoundException. The return value is whatever the feed's AddListener returns.
        return feedMapping[typeof(TFeed)].AddListener<TFeedEventData>(handler);
    }

    public void RemoveListener<TFeed, TFeedEventData>(EventHandler<TFeedEventData> handler)
        where TFeed : Feed
        where TFeedEventData : FeedEventData
    {
        // The same exact-type lookup applies here, so an unregistered feed type throws.
        feedMapping[typeof(TFeed)].RemoveListener(handler);
    }
    #endregion
    #region IDisposable

    public void Dispose()
    {
        // The cached instance is cleared before the feeds are disposed, so Current resolves a
        // fresh instance afterwards.
        current = null;
        foreach (Feed feed in feedMapping.Values)
        {
            feed.Dispose();
        }
    }
    #endregion
}
