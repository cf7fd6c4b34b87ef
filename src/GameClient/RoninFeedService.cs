/*
 * Application-level feed service that owns one PlayerFeed and a collection of standalone
 * subscribers for player info and the map. It subscribes all of them through the shared
 * FeedService and passes listener registrations either to a subscriber type or to a feed type.
 * When the map subscriber reports that it is subscribed, history for the SoP category is
 * requested. Current caches the resolved instance in a static field until Dispose clears it.
 */
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using System.Collections;
    using FeedServiceClient;
    using GameShared;
    using Turbine;
    using Turbine.Json;
    using Newtonsoft.Json.Linq;
    using Turbine.Logging;
    using Turbine.Threading.Deferrable;
    using Turbine.Threading.Tasks;

    public class RoninFeedService : IInitializeService, IDisposable
    {
        private static RoninFeedService current = null;
        /// <summary>
        /// The first access resolves from the service provider and caches the result; later calls
        /// return the cached instance until Dispose sets it back to null.
        /// </summary>
        public static RoninFeedService Current
        {
            get 
            {
                if (current == null)
                {
                    current = ServiceProvider.Current.GetRequiredService<RoninFeedService>();
                }
                return current;
            }
        }

        ILogger log;
        FeedService feedService;
        SubscriberCollection subscriberCollection;
        Dictionary<Type, Feed> feedMapping = new Dictionary<Type, Feed>();

        /// <summary>
        /// Builds every feed and subscriber at construction time. PlayerFeed is the only entry in
        /// feedMapping, so the feed-typed AddListener and RemoveListener work only with PlayerFeed.
        /// </summary>
        public RoninFeedService (FeedService feedService, IUnityTaskScheduler taskScheduler, ILogManager logManager)
        {
            feedMapping.Add(typeof(PlayerFeed), new PlayerFeed());
            this.feedService = feedService;
            log = logManager.GetLogger<RoninFeedService>();
            subscriberCollection = new SubscriberCollection(logManager);

            GameConstantTable gameConstants = StaticDataProvider.Get<GameConstantTable>();
            
            MapServiceSubscriber mapSubscriber = new MapServiceSubscriber(gameConstants, taskScheduler, logManager);
            // Attached before the subscriber is added, so the history request follows every
            // Subscribed event the map subscriber raises.
            mapSubscriber.Subscribed += MapServiceSubscriber_Subscribed;

            subscriberCollection.AddSubscriber(new PlayerInfoServiceSubscriber(gameConstants, taskScheduler, logManager));
            subscriberCollection.AddSubscriber(mapSubscriber);
        }

        /// <summary>
        /// The history request runs without waiting; any failure is only logged.
        /// </summary>
        private void MapServiceSubscriber_Subscribed(object sender, EventArgs e)
        {
            log.Debug("MapServiceSubscriber_Subscribed");
            RequestHistoryDeferred<MapServiceSubscriber>(MapServiceSubscriber.SopCategory)
                .Catch(exception =>
                       {
                log.Error("Failed to request SoP history from map service : {0}", exception);
            });
        }

        #region API

        /// <summary>
        /// Combines the subscription promises of every feed with those of the standalone
        /// subscribers, so the result settles only after all of them have.
        /// </summary>
        public IPromise SubscribeFeeds()
        {
            List<IPromise> allPromises = new List<IPromise>();
            foreach (var feed in feedMapping.Values)
            {
                allPromises.Add(feed.SubscribeAllSubscribersDeferred());
            }
            allPromises.Add(this.SubscribeAllDeferred());

            return Deferred.WhenAll(allPromises);
        }

        public bool TryGetSubscriber<TSubscriber>(out TSubscriber subscriber) where TSubscriber : Subscriber
        {
            return subscriberCollection.TryGetSubscriber(out subscriber);
        }

        /// <summary>
        /// A subscriber type that is not registered is logged at trace level and treated as success
        /// rather than failure.
        /// </summary>
        public IPromise RequestHistoryDeferred<TSubscriber>(string category) where TSubscriber : Subscriber
        {
            log.Trace("RequestHistoryDeferred {0} {1}", category, typeof(TSubscriber));
            TSubscriber subscriber;
            if (!subscriberCollection.TryGetSubscriber(out subscriber))
            {
                log.Trace("No subscriber found of type {0}", typeof(TSubscriber));
                return Promise.Success;
            }
            return feedService.RequestHistoryDeferred(category, subscriber);
        }

        /// <summary>
        /// Like RequestHistoryDeferred, a missing subscriber gives a promise that has already
        /// succeeded, so the location is skipped without any error.
        /// </summary>
        public IPromise SetLocationDeferred<TSubscriber>(short x, short y, short width, short height) where TSubscriber : Subscriber
        {
            log.Trace("SetLocationDeferred {0}", typeof(TSubscriber));
            TSubscriber subscriber;
            if (!subscriberCollection.TryGetSubscriber(out subscriber))
            {
                log.Trace("No subscriber found of type {0}", typeof(TSubscriber));
                return Promise.Success;
            }
            return feedService.SetLocationDeferred(subscriber, x, y, width, height);
        }

	    #endregion

	    #region IInitializeService

	    /// <summary>
	    /// Lets each feed build its subscribers and maps; this has to run before listeners are
	    /// added to a feed.
	    /// </summary>
	    public void Initialize ()
	    {
	        foreach (var feed in feedMapping.Values)
	        {
	            feed.Initialize();
	        }
	    }

        #endregion

        #region SubscriberAndListeners

        public IEnumerable<FeedEventData> AddListener<TSubscriber, TEventData>(string category, EventHandler<TEventData> handler)
            where TSubscriber : Subscriber
            where TEventData : FeedEventData
        {
            log.Trace("AddListener {0} {1} {2}", typeof(TSubscriber), category, typeof(TEventData));
             return subscriberCollection.AddListener<TSubscriber, TEventData>(category, handler);
        }

        public void RemoveListener<TSubscriber, TEventData>(string category, EventHandler<TEventData> handler)
            where TSubscriber : Subscriber
            where TEventData : FeedEventData
        {
            subscriberCollection.RemoveListener<TSubscriber, TEventData>(category, handler);
        }

        #endregion

        /// <summary>
        /// The feedMapping indexer throws KeyNotFoundException for a feed type that was not
        /// registered in the constructor.
        /// </summary>
        public List<FeedEventData> AddListener<TFeed, TFeedEventData>(EventHandler<TFeedEventData> handler)
            where TFeed : Feed
            where TFeedEventData : FeedEventData
        {
            return feedMapping[typeof (TFeed)].AddListener(handler);
        }

        public void RemoveListener<TFeed, TFeedEventData>(EventHandler<TFeedEventData> handler)
            where TFeed: Feed
            where TFeedEventData : FeedEventData
        {
            feedMapping[typeof (TFeed)].RemoveListener(handler);
        }

        /// <summary>
        /// Clears the cached static first, so the next access to Current resolves a new instance
        /// from the provider.
        /// </summary>
        public void Dispose()
        {
            current = null;
            foreach (var feed in feedMapping.Values)
            {
                feed.Dispose();
            }
        }

        /// <summary>
        /// The same pattern as Feed.SubscribeAllSubscribersDeferred, applied to the standalone
        /// subscriber collection.
        /// </summary>
        IPromise SubscribeAllDeferred()
        {
            log.Trace("SubscribeAllDeferred");
		    List<IPromise> allPromises = new List<IPromise>();
		    foreach (Subscriber subscriber in subscriberCollection)
		    {
			    allPromises.Add(feedService.SubscribeDeferred(subscriber));		    
            }
            return feedService.EnsureConnectedDeferred().ThenWaitFor(() => Deferred.WhenAll(allPromises));
        }
    }
}
