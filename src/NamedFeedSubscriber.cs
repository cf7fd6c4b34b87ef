/*
 * Base for a subscriber to one named feed category. It turns incoming JSON events into typed event
 * data through a FeedEventDispatcher and passes them to listeners. Derived classes declare their
 * event types in RegisterEventHandlers, which the base constructor calls before any derived
 * constructor body runs. When CachedEventCount is positive, the most recent events are kept in a
 * list ordered by Id, and AddListener returns that list. Messages are queued onto the Unity task
 * scheduler before they are dispatched.
 */
using FeedServiceClient;
using GameClient;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine;
public abstract class NamedFeedSubscriber : IMultiNamedFeedSubscriber, INamedFeedSubscriber, IFeedSubscriber, IDisposable
{
    public delegate void SubscriberReady(NamedFeedSubscriber subscriber);

    public event SubscriberReady Ready;

    private List<FeedEventData> previousEvents;

    protected ILogger log;

    protected ITaskScheduler taskScheduler;

    protected FeedService feedService;

    public abstract string Category { get; }

    public abstract Guid Subscribe();

    public abstract Guid Unsubscribe();

    protected abstract void RegisterEventHandlers();

    /// <summary>
    /// A positive value turns on the event cache and sets its size. It is read inside the base
    /// constructor, so an override must not depend on fields set in a derived constructor.
    /// </summary>
    protected virtual int CachedEventCount { get { return 0; } }

    bool CachesEvents { get { return CachedEventCount > 0; } }

    /// <summary>
    /// Filled by RegisterEventHandlerType; Feed.AddSubscriber reads it through GetHandledEventTypes
    /// to map each type to this category.
    /// </summary>
    private HashSet<Type> handledEventTypes = new HashSet<Type>();

    protected NamedFeedSubscriber()
    {
        EventDispatcher = new FeedEventDispatcher();
        taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
        feedService = ServiceProvider.Current.GetRequiredService<FeedService>();

        if (CachesEvents)
            previousEvents = new List<FeedEventData>(CachedEventCount);

        RegisterEventHandlers();
    }

    public bool IsReady { get; private set; }

    public Guid FeedId { get; set; }

    public string FeedName { get; protected set; }

    public virtual bool RequiresSubscribe { get { return true; } }

	public bool RestrictLocation
	{
		get
		{
			return true;
		}
	}

	protected FeedEventDispatcher EventDispatcher { get; set; }

    /// <summary>
    /// Marks the subscriber ready and notifies any Ready handlers, such as the owning Feed that is
    /// counting ready subscribers.
    /// </summary>
    public virtual void OnFirstConnect()
    {
        IsReady = true;

        if (Ready != null)
        {
            Ready(this);
        }
    }

	public virtual void OnFirstConnectWithNameAndId(string feedName, Guid feedId, string category)
	{
		this.log.Info("{0} feed on first connected", new object[]
		{
			feedName
		});
        IsReady = true;

        if (Ready != null)
        {
            Ready(this);
        }
    }

    /// <summary>
    /// Throws when a derived class has not assigned `log`. When caching is enabled it starts a
    /// fetch of earlier events but does not wait for it.
    /// </summary>
    public virtual void OnConnect()
    {
        Turbine.Guard.Argument.IsNotNull(log, "log", string.Format("Implementing class {0} did not set Log reference!", GetType()));
        log.Info("{0} feed connected", FeedName);
        if (CachesEvents)
        {
            log.Info("{0} getting previous", FeedName);
            GetPreviousEventsDeferred();
        }
    }

    public virtual void OnDisconnect()
    {
        log.Info("{0} feed disconnected", FeedName);
    }

	/// <summary>
	/// Moves dispatch onto the Unity task scheduler so listeners run there. Dispatch exceptions are
	/// logged as warnings and are not rethrown.
	/// </summary>
	public virtual void OnMessage(JToken feedEvent, Guid feedId, string category)
	{
		this.taskScheduler.QueueTask(delegate
		{
			FeedEventData eventData = null;

			try
			{
				this.DispatchEvent(feedEvent, eventData);
			}
			catch (Exception ex)
			{
				this.log.Warn("Error dispatching event {0}\n{1}", new object[]
				{
					eventData,
					ex
				});
			}
		});
	}

	/// <summary>
	/// When caching is enabled, a successfully dispatched event is stored. Otherwise a warning is
	/// logged with the event's data.type, falling back to a generic message if reading that field
	/// throws.
	/// </summary>
	private void DispatchEvent(JToken feedEvent, FeedEventData eventData)
	{
		this.EventDispatcher.DispatchEvent(this, feedEvent, out eventData);
		if (this.CachesEvents)
		{
			if (eventData != null)
			{
				this.UpdateCachedEvents(eventData);
			}
			else
			{
				try
				{
					this.log.Warn("Event not handled for feed event {0}", new object[]
					{
						feedEvent["data"]["type"]
					});
				}
				catch
				{
					this.log.Warn("Feed event not handled.");
				}
			}
		}
	}

	/// <summary>
	/// Keeps the cache ordered by descending Id with at most CachedEventCount entries, and ignores
	/// an Id that is already stored. A newer event is inserted before the first smaller Id; an
	/// older one is appended at the end. Example: with a limit of 3 and Ids [9,7,5], a new event 8
	/// trims the list to [9,7] and then gives [9,8,7].
	/// </summary>
	private void UpdateCachedEvents(FeedEventData eventData)
	{
		bool stored = false;
		int i = 0;
		while (i < this.previousEvents.Count)
		{
			if (eventData.Id == this.previousEvents[i].Id)
			{
				stored = true;
				break;
			}
			else
			{
				if (this.previousEvents.Count >= this.CachedEventCount)
				{
					// Cuts the list down to CachedEventCount − 1 entries so that the insert or
					// append that follows brings it back to the limit.
					int excess = this.previousEvents.Count - this.CachedEventCount;
					excess++;
					this.previousEvents.RemoveRange(this.CachedEventCount - 1, excess);
				}
				if (eventData.Id > this.previousEvents[i].Id)
				{
					this.previousEvents.Insert(i, eventData);
					stored = true;
					break;
				}
				i++;
			}
		}
		if (!stored)
		{
			this.previousEvents.Add(eventData);
		}
	}

    /// <summary>
    /// A null error code is replaced by placeholder text so the log line is always complete.
    /// </summary>
    public virtual void OnError(int statusCode, string errorCode)
    {
        if (errorCode == null)
        {
            errorCode = "No Error Code Found";
        }
        log.Error("Feed {0} error: {1} {2}", FeedName, statusCode, errorCode);
    }

	public virtual void OnGetEvents()
	{
	}

	public bool CanProvideEventType<TFeedEventData>() where TFeedEventData : FeedEventData
	{
		return this.handledEventTypes.Contains(typeof(TFeedEventData));
	}

	public HashSet<Type> GetHandledEventTypes()
	{
		return this.handledEventTypes;
	}

	/// <summary>
	/// Returns the subscriber's own cache list, which keeps changing as events arrive; it is null
	/// when CachedEventCount is 0.
	/// </summary>
	public List<FeedEventData> AddListener<TFeedEventData>(EventHandler<TFeedEventData> handler) where TFeedEventData : FeedEventData
	{
		this.EventDispatcher.AddListener<TFeedEventData>(handler);
		return this.previousEvents;
	}

	public void RemoveListener<TFeedEventData>(EventHandler<TFeedEventData> handler) where TFeedEventData : FeedEventData
	{
		this.EventDispatcher.RemoveListener(handler);
	}

	public void Dispose()
	{
		this.EventDispatcher.Dispose();
	}

	/// <summary>
	/// Derived classes call this from RegisterEventHandlers so the dispatcher can build this type
	/// and Feed can route listeners for it.
	/// </summary>
	protected void RegisterEventHandlerType<TFeedEventData>() where TFeedEventData : FeedEventData
	{
		this.EventDispatcher.RegisterEventType<TFeedEventData>();
		this.handledEventTypes.Add(typeof(TFeedEventData));
	}

	/// <summary>
	/// The default does nothing; a caching subclass overrides it, for example with one of the fetch
	/// helpers below.
	/// </summary>
	protected virtual IPromise GetPreviousEventsDeferred()
	{
		return Promise.Success;
	}

	protected IPromise GetPreviousEventsByCountDeferred(int count)
	{
		this.log.Info("Get previous by count");
		return this.feedService.GetEventsByCountDeferred(this, count).Catch(delegate(Exception ex)
		{
			this.log.Error("Failed to request events by count.\n{0}", new object[]
			{
				ex
			});
			// Logs the failure and throws it again from the handler so the returned promise does
			// not turn into success.
			throw ex;
		});
	}

	protected IPromise GetPreviousEventsByIndexDeferred(long id, int count)
	{
		this.log.Info("Get previous by index");
		// The id is cast to int before it goes to the feed service.
		return this.feedService.GetEventsByIdDeferred(this, (int)id, count).Catch(delegate(Exception ex)
		{
			this.log.Error("Failed to request events by index.\n{0}", new object[]
			{
				ex
			});
			throw ex;
		});
	}

	protected IPromise GetPreviousEventsByTimeDeferred(int time, int count)
	{
		this.log.Info("Get previous by time");
		// `time` is a number of days: the fetch starts that many days before the current UTC time.
		return this.feedService.GetEventsByTimeDeferred(this, DateTime.UtcNow.AddDays((double)(-time)), count).Catch(delegate(Exception ex)
		{
			this.log.Error("Failed to request events by time.\n{0}", new object[]
			{
				ex
			});
			throw ex;
		});
	}
}
