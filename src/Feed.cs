/*
 * Base for a feed that groups named subscribers by category and routes typed listeners to them.
 * AddSubscriber records each subscriber under its category and maps every event data type it
 * handles to that category, so AddListener and RemoveListener can find the right subscriber from
 * the type alone. SubscribeAllSubscribersDeferred subscribes them all with the feed service. The
 * Ready event is raised when the last subscriber reports ready. Derived classes fill the maps in
 * Initialize.
 */
using FeedServiceClient;
using GameShared;
using GamePlayerInfoServiceClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine;
using GameClient;

public abstract class Feed : IDisposable
{
    public delegate void FeedReady();

	protected ILogger log;

	protected ITaskScheduler taskScheduler;

	protected FeedService feedService;
    
    /// <summary>
    /// One subscriber per category; Dictionary.Add rejects a second subscriber with the same
    /// category.
    /// </summary>
    protected Dictionary<string, NamedFeedSubscriber> subscribersByCategory = new Dictionary<string, NamedFeedSubscriber>();

	/// <summary>
	/// Maps each event data type to the one category that handles it; two subscribers handling the
	/// same type make AddSubscriber throw.
	/// </summary>
	protected Dictionary<Type, string> eventDataToCategory = new Dictionary<Type, string>();

	public abstract void Initialize();

	public event Feed.FeedReady Ready;

	public bool IsReady { get; private set; }

	public Feed()
	{
		this.taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
		this.feedService = ServiceProvider.Current.GetRequiredService<FeedService>();
	}

    protected List<NamedFeedSubscriber> GetSubscribers()
    {
        return subscribersByCategory.Values.ToList();
    }

	/// <summary>
	/// Throws InvalidOperationException when no subscriber handles the type. Otherwise it returns
	/// what the subscriber returns, which is its cached recent events.
	/// </summary>
	public List<FeedEventData> AddListener<TFeedEventData>(EventHandler<TFeedEventData> handler) where TFeedEventData : FeedEventData
	{
		NamedFeedSubscriber subscriber;
		if (!this.TryGetSubscriber<TFeedEventData>(out subscriber))
		{
			throw new InvalidOperationException(string.Format("No subscriber for type {0}", typeof(TFeedEventData)));
		}
		return subscriber.AddListener(handler);
	}

	public void RemoveListener<TFeedEventData>(EventHandler<TFeedEventData> handler) where TFeedEventData : FeedEventData
	{
		NamedFeedSubscriber subscriber;
		if (!this.TryGetSubscriber<TFeedEventData>(out subscriber))
		{
			throw new InvalidOperationException(string.Format("No subscriber for type {0}", typeof(TFeedEventData)));
		}
		subscriber.RemoveListener(handler);
	}

	/// <summary>
	/// The subscriber is added to the category map before its types are registered, so a duplicate
	/// event type throws after the category entry already exists.
	/// </summary>
	protected void AddSubscriber(NamedFeedSubscriber subscriber)
	{
        subscriber.Ready += this.NamedFeedSubcriber_Ready;
        this.subscribersByCategory.Add(subscriber.Category, subscriber);
        foreach (Type type in subscriber.GetHandledEventTypes())
        {
            this.eventDataToCategory.Add(type, subscriber.Category);
        }
    }

	public void Dispose()
	{
		using (Dictionary<string, NamedFeedSubscriber>.ValueCollection.Enumerator enumerator = this.subscribersByCategory.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				NamedFeedSubscriber subscriber = enumerator.Current;
                try
                {
                    subscriber.Dispose();
                }
                catch
                {
                }
			}
		}
	}

	/// <summary>
	/// Resolves in two steps, first from the type to its category and then from the category to its
	/// subscriber, logging an error if either step fails.
	/// </summary>
	public bool TryGetSubscriber<TFeedEventData>(out NamedFeedSubscriber subscriber) where TFeedEventData : FeedEventData
	{
		string category;
		if (!this.eventDataToCategory.TryGetValue(typeof(TFeedEventData), out category))
		{
			this.log.Error("Error: No category found for event {0}", new object[]
			{
				typeof(TFeedEventData)
			});
			subscriber = null;
			return false;
		}
		if (!this.subscribersByCategory.TryGetValue(category, out subscriber))
		{
			this.log.Error("Error: No subscriber for category {0}", new object[]
			{
				category
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Each SubscribeDeferred call is started at once inside the loop. The returned promise first
	/// waits for the connection and then for all of the subscriptions together.
	/// </summary>
	public IPromise SubscribeAllSubscribersDeferred()
	{
		List<IPromise> allPromises = new List<IPromise>();
        foreach (NamedFeedSubscriber current in this.subscribersByCategory.Values)
        {
            allPromises.Add(this.feedService.SubscribeDeferred(current));
        }
	    return this.feedService.EnsureConnectedDeferred().ThenWaitFor(() => Deferred.WhenAll(allPromises));
    }

	protected IPromise UnsubscribeAllSubscribersDeferred()
	{
		List<IPromise> list = new List<IPromise>();
		foreach (NamedFeedSubscriber current in this.subscribersByCategory.Values)
		{
			list.Add(this.feedService.Unsubscribe(current));
		}
		return Deferred.WhenAll(list);
	}

	/// <summary>
	/// Detaches itself so each subscriber reports only once, then returns early while any
	/// subscriber is still not ready. The feed becomes ready when the subscriber that completes the
	/// set reports.
	/// </summary>
	private void NamedFeedSubcriber_Ready(NamedFeedSubscriber subscriber)
    {
        subscriber.Ready -= NamedFeedSubcriber_Ready;
        foreach (NamedFeedSubscriber value in subscribersByCategory.Values)
        {
            if (!value.IsReady)
            {
                return;
            }
        }
        IsReady = true;

        if (Ready != null)
        {
            Ready();
        }
    }
}
