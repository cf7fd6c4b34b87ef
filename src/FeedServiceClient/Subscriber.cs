/*
 * Base class for client objects that receive feed events for a fixed set of categories. The
 * constructor builds one event dispatcher for each category. Where a positive history amount is
 * configured, it also builds a cache of that size. The connection layer drives the object through
 * the ISubscriber methods: OnConnect stores the SubscriptionInfo and empties the caches, OnMessage
 * sends each event to Dispatch, and OnDisconnect clears the subscription. Dispatch runs decoding
 * and delivery as a task on the scheduler. AddListener gives a new listener the cached events so
 * it can catch up.
 */
using System;
using System.Collections.Generic;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared;
using Turbine.Logging;
using Newtonsoft.Json.Linq;

namespace FeedServiceClient
{
    public abstract class Subscriber : ISubscriber
    {
        public event EventHandler<GetEventsEventArgs> GetEventsReceived;
        public event EventHandler<GetEventsEventArgs> GetEventsCompleted;
        public event EventHandler Subscribed;
        public event EventHandler Usubscribed;

        protected ILogger log;
        protected ITaskScheduler taskScheduler;
        /// <summary>
        /// Only categories with a usable history amount get an entry here, so a missing cache is a
        /// normal case throughout.
        /// </summary>
        protected IDictionary<string, EventCache> cachedEventsByCategory;
        protected IDictionary<string, FeedEventDispatcher> eventDispatchersByCategory;

        /// <summary>
        /// The base constructor reads this property before any derived constructor body runs.
        /// Overrides of this property and of HistoryAmountIDsByCategory must not rely on fields
        /// that the derived constructor sets.
        /// </summary>
        protected abstract string[] Categories
        {
            get;
        }

        protected abstract IDictionary<string, DataID> HistoryAmountIDsByCategory
        {
            get;
        }

        public bool IsSubscribed
        {
            get
            {
                return Subscription != null;
            }
        }

        string[] ISubscriber.Categories
        {
            get
            {
                return Categories;
            }
        }

        /// <summary>
        /// OnConnect sets this and OnDisconnect sets it to null. IsSubscribed, HasReveicedHistory
        /// and TryGetLatestEventID all read it.
        /// </summary>
        private SubscriptionInfo Subscription
        {
            get;
            set;
        }

        SubscriptionInfo ISubscriber.Subscription
        {
            get
            {
                return Subscription;
            }
        }

        protected Subscriber(GameConstantTable gameConstantTable, IUnityTaskScheduler taskScheduler, ILogManager logManager)
        {
            this.taskScheduler = taskScheduler;
            log = logManager.GetLogger(GetType());

            cachedEventsByCategory = new Dictionary<string, EventCache>();
            eventDispatchersByCategory = new Dictionary<string, FeedEventDispatcher>();

            // A category listed twice makes the dispatcher Add throw ArgumentException. A cache is
            // created only when three things hold: the category has a history ID, the constant
            // table has that ID, and the value cast to int is positive. Example: a configured 20
            // gives an EventCache(20), while 0 or a missing entry leaves the category without a
            // cache but still able to dispatch.
            foreach (string category in Categories)
            {
                eventDispatchersByCategory.Add(category, new FeedEventDispatcher());

                DataID id;
                if (!HistoryAmountIDsByCategory.TryGetValue(category, out id))
                {
                    log.Trace("{0} has no history amount ID for category {1}", this, category);
                    continue;
                }
                    
                GameConstant amountConfig;
                if (!gameConstantTable.TryGet(id, out amountConfig))
                {
                    log.Trace("{0} has no history amount configured for category {1}", this, category);
                    continue;
                }

                int amount = (int)amountConfig.Value;
                if (amount <= 0)
                {
                    log.Trace("{0} has invalid history {1} configured for category {2}", this, amount, category);
                    continue;
                }

                cachedEventsByCategory.Add(category, new EventCache(amount));
            }
        }

        protected abstract IPromise SubscribeDeferred(Guid commandID);

        protected abstract IPromise UnsubscribeDeferred(Guid commandID);

        bool ISubscriber.TryGetHistoryAmountID(string category, out DataID id)
        {
            return HistoryAmountIDsByCategory.TryGetValue(category, out id);
        }

        IPromise ISubscriber.SubscribeDeferred(Guid commandID)
        {
            return SubscribeDeferred(commandID);
        }

        IPromise ISubscriber.UnsubscribeDeferred(Guid commandID)
        {
            return UnsubscribeDeferred(commandID);
        }

        void ISubscriber.OnConnect(SubscriptionInfo subscription)
        {
            log.Trace("Connected");

            Subscription = subscription;

            // The caches are emptied on every connect, so the events they return come only from
            // the current connection.
            foreach (KeyValuePair<string, EventCache> cache in cachedEventsByCategory)
                cache.Value.Clear();

            // An exception from a Subscribed handler is logged and swallowed, so it does not stop
            // the connect from completing.
            try
            {
                OnSubscribed();
            }
            catch (Exception ex)
            {
                log.Error("Error invoking Subscribed: {0}", ex);
            }
        }

        void ISubscriber.OnDisconnect()
        {
            log.Trace("Disconnected");

            Subscription = null;

            try
            {
                OnUnsubscribed();
            }
            catch (Exception ex)
            {
                log.Error("Error invoking Unsubscribed: {0}", ex);
            }
        }

        void ISubscriber.OnGetEvents(string category)
        {
            log.Trace("Get Events Received");
            OnGetEventsReceived(new GetEventsEventArgs(category));
        }

        void ISubscriber.OnGetEventsCompleted(string category)
        {
            log.Trace("Get Events Completed");
            OnGetEventsCompleted(new GetEventsEventArgs(category));
        }

        void ISubscriber.OnMessage(string category, JToken data)
        {
            log.Trace("Message Received");
            Dispatch(category, data);
        }
        
        /// <summary>
        /// Returns false while not subscribed, and also for a category the subscription has never
        /// seen.
        /// </summary>
        public bool HasReveicedHistory(string category)
        {
            return Subscription != null && Subscription.CheckIfReceivedHistory(category);
        }

        /// <summary>
        /// Returns -1 and false when not subscribed. Otherwise it returns the subscription's stored
        /// ID for the category, if there is one.
        /// </summary>
        public bool TryGetLatestEventID(string category, out long latestEventID)
        {
            if (Subscription == null)
            {
                latestEventID = -1;
                return false;
            }

            return Subscription.TryGetLatestEventID(category, out latestEventID);
        }

        /// <summary>
        /// Receive cached and future events.
        /// </summary>
        /// <typeparam name="T">Event type</typeparam>
        /// <param name="category">Channel category</param>
        /// <param name="handler">Handler function</param>
        /// <returns>Cached events</returns>
        public IEnumerable<FeedEventData> AddListener<T>(string category, EventHandler<T> handler) where T : FeedEventData
        {
            // The handler is registered before the cache is returned. Events dispatched after this
            // call reach the handler, while the returned cache covers earlier events. A null
            // result has two causes. With an unknown category nothing is registered. With a
            // category that has no cache, the handler is registered but there is no history to
            // replay.
            FeedEventDispatcher eventDispatcher;
            if (!eventDispatchersByCategory.TryGetValue(category, out eventDispatcher))
            {
                log.Error("No dispatcher found for category: {0}", category);
                return null;
            }

            eventDispatcher.AddListener(handler);

            EventCache cachedEvents;
            if (!cachedEventsByCategory.TryGetValue(category, out cachedEvents))
            {
                log.Trace("No cache found for category: {0}", category);
                return null;
            }

            return cachedEvents;
        }

        /// <summary>
        /// Stop receiving events.
        /// </summary>
        /// <typeparam name="T">Event type</typeparam>
        /// <param name="category">Channel category</param>
        /// <param name="handler">Handler function</param>
        public void RemoveListener<T>(string category, EventHandler<T> handler) where T : FeedEventData
        {
            // An unknown category is logged as an error and ignored.
            FeedEventDispatcher eventDispatcher;
            if (!eventDispatchersByCategory.TryGetValue(category, out eventDispatcher))
            {
                log.Error("No dispatcher found for category: {0}", category);
                return;
            }

            eventDispatcher.RemoveListener(handler);
        }

        /// <summary>
        /// The handlers run synchronously on the calling thread. An exception from them reaches the
        /// caller: OnConnect and OnDisconnect catch it, but the get-events paths do not.
        /// </summary>
        protected void OnGetEventsReceived(GetEventsEventArgs e)
        {
            if (GetEventsReceived != null)
                GetEventsReceived(this, e);
        }

        protected void OnGetEventsCompleted(GetEventsEventArgs e)
        {
            if (GetEventsCompleted != null)
                GetEventsCompleted(this, e);
        }

        protected void OnSubscribed()
        {
            if (Subscribed != null)
                Subscribed(this, EventArgs.Empty);
        }

        protected void OnUnsubscribed()
        {
            if (Usubscribed != null)
                Usubscribed(this, EventArgs.Empty);
        }

        /// <summary>
        /// The dispatcher and cache are looked up now, on the caller's thread. Decoding, delivery
        /// to listeners and the cache insert run later as one task on the scheduler, so the cache
        /// is updated only after that event's listeners have been called. An event for a category
        /// with no dispatcher is dropped with a trace.
        /// </summary>
        protected void Dispatch(string category, JToken feedEvent)
        {
            FeedEventDispatcher eventDispatcher;
            if (!eventDispatchersByCategory.TryGetValue(category, out eventDispatcher))
            {
                log.Trace("No dispatcher found for category: {0}", category);
                return;
            }

            EventCache cachedEvents;
            if (!cachedEventsByCategory.TryGetValue(category, out cachedEvents))
            {
                log.Trace("No cache found for category: {0}", category);
            }

            taskScheduler.QueueTask(() => {
                FeedEventData eventData;
                // DispatchEvent outputs the decoded event, and that is what gets cached. For a
                // category without a cache the event is delivered but not stored.
                eventDispatcher.DispatchEvent(this, feedEvent, out eventData);
                if (cachedEvents != null)
                    cachedEvents.Add(eventData);
            });
        }

        /// <summary>
        /// Registers T as an event type with the category's dispatcher. An unknown category is
        /// logged and ignored.
        /// </summary>
        protected void RegisterEventType<T>(string category) where T : FeedEventData
        {
            FeedEventDispatcher eventDispatcher;
            if (!eventDispatchersByCategory.TryGetValue(category, out eventDispatcher))
            {
                log.Error("No dispatcher found for category: {0}", category);
                return;
            }

            eventDispatcher.RegisterEventType<T>();
        }
    }
}
