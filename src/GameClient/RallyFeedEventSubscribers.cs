/*
 * Owns the two rally feed subscribers, one persistent and one non-persistent, and offers them to
 * the client as a single service. The constructor builds both from the game constant table and
 * hooks the persistent subscriber's events: once it is subscribed its history is requested, and
 * its event fetches are reported through GetEventsStatusChange. SubscribeToFeedDeferred connects
 * the feed service and subscribes both, and listeners are routed to one subscriber or the other by
 * Channel.
 */
using GameShared;
using System;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine;

namespace GameClient
{
  public class RallyFeedEventSubscribers : IDisposable, IInitializeService
  {
    /// <summary>
    /// Selects which subscriber a listener is attached to; Invalid matches neither.
    /// </summary>
    public enum Channel
    {
      Invalid,
      Persistent,
      NonPersistent,
    }

    private ILogger log;
    private FeedServiceClient.FeedService feedService;
    private RallyPersistentSubscriber rallyPersistentSubscriber;
    private RallyNonPersistentSubscriber rallyNonPersistentSubscriber;

    private IUnityTaskScheduler taskScheduler;
    /// <summary>
    /// Reports true when the persistent subscriber receives events and false when that fetch
    /// completes; the non-persistent subscriber never feeds it.
    /// </summary>
    public event Action<bool> GetEventsStatusChange = null;

    public RallyFeedEventSubscribers(FeedServiceClient.FeedService feedService, IUnityTaskScheduler taskScheduler, ILogManager logManager)
    {
      log = logManager.GetLogger<RallyFeedEventSubscribers>();
      this.taskScheduler = taskScheduler;

      this.feedService = feedService;

      GameConstantTable gctable = StaticDataProvider.Get<GameConstantTable>();
      rallyPersistentSubscriber = new RallyPersistentSubscriber(gctable, taskScheduler, logManager);
      rallyPersistentSubscriber.Subscribed += RallyPersistentSubscriber_Subscribed;
      rallyPersistentSubscriber.GetEventsReceived += RallyPersistentSubscriber_GetEventsReceived;
      rallyPersistentSubscriber.GetEventsCompleted += RallyPersistentSubscriber_GetEventsCompleted;
      rallyNonPersistentSubscriber = new RallyNonPersistentSubscriber(gctable, taskScheduler, logManager);
    }

    /// <summary>
    /// History is requested only after the subscription exists; a failure is logged here rather
    /// than passed on.
    /// </summary>
    private void RallyPersistentSubscriber_Subscribed(object sender, EventArgs e)
    {
      log.Trace("Persistent rally subscribed; requesting history");
      feedService.RequestHistoryDeferred(RallyPersistentSubscriber.RallyCategory, rallyPersistentSubscriber)
          .Catch((exception) =>
          {
            log.Error("Failed to request persisten rally history: {0}", exception);
          });
    }

    private void RallyPersistentSubscriber_GetEventsReceived(object sender, FeedServiceClient.GetEventsEventArgs e)
    {
      if (GetEventsStatusChange != null)
      {
        GetEventsStatusChange(true);
      }
    }

    private void RallyPersistentSubscriber_GetEventsCompleted(object sender, FeedServiceClient.GetEventsEventArgs e)
    {
      if (GetEventsStatusChange != null)
      {
        GetEventsStatusChange(false);
      }
    }

    public void Initialize()
    {
    }

    /// <summary>
    /// Resolved from the service provider on each access, so the service must be registered first.
    /// </summary>
    public static RallyFeedEventSubscribers Current
    {
      get { return Turbine.ServiceProvider.Current.GetRequiredService<RallyFeedEventSubscribers>(); }
    }

    /// <summary>
    /// Returns whatever the chosen subscriber's AddListener returns, or null for Invalid or an
    /// unlisted channel and when adding throws, in which case the exception is logged.
    /// </summary>
    public IEnumerable<FeedServiceClient.FeedEventData> TryAddListener<TFeedEventData>(Channel channel, EventHandler<TFeedEventData> handler)
        where TFeedEventData : FeedServiceClient.FeedEventData
    {
      try
      {
        switch (channel)
        {
          case Channel.Persistent:
            return rallyPersistentSubscriber.AddListener<TFeedEventData>(RallyPersistentSubscriber.RallyCategory, handler);

          case Channel.NonPersistent:
            return rallyNonPersistentSubscriber.AddListener<TFeedEventData>(RallyNonPersistentSubscriber.RallyCategory, handler);

          case Channel.Invalid:
          default:
            return null;
        }
      }
      catch (Exception e)
      {
        log.Error("Failed to add listener: {0}", e);
        return null;
      }
    }

    /// <summary>
    /// An Invalid channel matches no case, so nothing is removed and true is still returned; false
    /// means removal threw and was logged.
    /// </summary>
    public bool TryRemoveListener<TFeedEventData>(Channel channel, EventHandler<TFeedEventData> handler)
        where TFeedEventData : FeedServiceClient.FeedEventData
    {
      try
      {
        switch (channel)
        {
          case Channel.Persistent:
            rallyPersistentSubscriber.RemoveListener<TFeedEventData>(RallyPersistentSubscriber.RallyCategory, handler);
            break;

          case Channel.NonPersistent:
            rallyNonPersistentSubscriber.RemoveListener<TFeedEventData>(RallyNonPersistentSubscriber.RallyCategory, handler);
            break;
        }

        return true;
      }
      catch (Exception e)
      {
        log.Error("Failed to remove listener: {0}", e);
        return false;
      }
    }

    /// <summary>
    /// Subscribing waits until the feed connection is established; both subscriptions then start
    /// together, each with its own error logging, and the returned promise waits for both.
    /// </summary>
    public IPromise SubscribeToFeedDeferred()
    {
      return feedService.EnsureConnectedDeferred().ThenWaitFor(taskScheduler,
          () => Deferred.WhenAll(
            feedService.SubscribeDeferred(rallyPersistentSubscriber)
            .Catch(ex => log.Error("Error subscribing to persistent rally: {0}", ex)),
            feedService.SubscribeDeferred(rallyNonPersistentSubscriber)
            .Catch(ex => log.Error("Error subscribing to non-persisten rally: {0}", ex))
            )
        );
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Requests the same persistent history as the Subscribed handler, but hands the promise to the
    /// caller with no error logging attached.
    /// </summary>
    public IPromise GetPreviousMessagesDeferred()
    {
      log.Trace("Requesting rally history");
      return feedService.RequestHistoryDeferred(RallyPersistentSubscriber.RallyCategory, rallyPersistentSubscriber);
    }
  }
}
