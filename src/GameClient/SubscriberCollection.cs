using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Logging;

namespace GameClient
{
    /// <summary>
    /// A wrapper for FeedServiceClient.Subscriber instances
    /// </summary>
    public class SubscriberCollection : IEnumerable<FeedServiceClient.Subscriber>
    {
        private ILogger log;
        private IDictionary<Type, FeedServiceClient.Subscriber> subscribersByType;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logManager">Log manager</param>
        public SubscriberCollection(ILogManager logManager)
        {
            log = logManager.GetLogger<SubscriberCollection>();
            subscribersByType = new Dictionary<Type, FeedServiceClient.Subscriber>();
        }

        /// <summary>
        /// Gets the logger for this class
        /// </summary>
        protected ILogger Log
        {
            get { return log; }
        }

        /// <summary>
        /// Adds a subscriber to the collection.
        /// </summary>
        /// <param name="subscriber">Subscriber to add.</param>
        public void AddSubscriber(FeedServiceClient.Subscriber subscriber)
        {
            // Subscribers are keyed by their exact runtime type, so only one instance per concrete
            // type can be held. A subclass instance is stored under its own type, not its base
            // type.
            Type type = subscriber.GetType();

            // A duplicate type is logged and ignored rather than thrown, so the first registered
            // instance stays in place.
            if (subscribersByType.ContainsKey(type))
            {
                this.log.Error("Collection already contains subscriber of type {0}", type);
                return;
            }

            subscribersByType.Add(type, subscriber);
        }

        /// <summary>
        /// Removes a subscriber from the collection
        /// </summary>
        /// <param name="subscriber">Subscriber to remove.</param>
        /// <returns>True if collection contained subscriber; false if not.</returns>
        public bool RemoveSubscriber(FeedServiceClient.Subscriber subscriber)
        {
            Type type = subscriber.GetType();
            // Removal goes by type alone, so any instance of the same concrete type removes the
            // stored one, even if it is a different object.
            return subscribersByType.Remove(type);
        }

        /// <summary>
        /// Try to get a subscriber from the collection
        /// </summary>
        /// <typeparam name="TSubscriber">Type of subscriber</typeparam>
        /// <param name="subscriber">Subscriber found</param>
        /// <returns>True if succeeded, false otherwise</returns>
        public bool TryGetSubscriber<TSubscriber>(out TSubscriber subscriber) where TSubscriber : FeedServiceClient.Subscriber
        {
            FeedServiceClient.Subscriber baseSubscriber;
            // Lookup uses typeof(TSubscriber) exactly, so asking for a base type does not find a
            // derived subscriber registered under its own type.
            if (!subscribersByType.TryGetValue(typeof(TSubscriber), out baseSubscriber))
            {
                subscriber = null;
                return false;
            }

            // This cast cannot fail, because the entry stored under typeof(TSubscriber) is always
            // an instance of exactly that type.
            subscriber = (TSubscriber)baseSubscriber;
            return true;
        }

        /// <summary>
        /// Adds an event listener
        /// </summary>
        /// <typeparam name="TSubscriber">Type of subscriber to add listener to.</typeparam>
        /// <typeparam name="TEventData">Type of event data.</typeparam>
        /// <param name="category">Category for the event.</param>
        /// <param name="handler">Event handler to add.</param>
        /// <returns>Events that were queued, or null if subscriber could not be found</returns>
        public IEnumerable<FeedServiceClient.FeedEventData> AddListener<TSubscriber, TEventData>(string category, EventHandler<TEventData> handler)
            where TSubscriber : FeedServiceClient.Subscriber
            where TEventData : FeedServiceClient.FeedEventData
        {
            FeedServiceClient.Subscriber subscriber;
            if (!subscribersByType.TryGetValue(typeof(TSubscriber), out subscriber))
            {
                this.log.Error("No subscriber found for type: {0}", typeof(TSubscriber));
                // Callers must treat null as "no subscriber", which is distinct from an empty set
                // of queued events.
                return null;
            }

            return subscriber.AddListener<TEventData>(category, handler);
        }

        /// <summary>
        /// Removes an event listener
        /// </summary>
        /// <typeparam name="TSubscriber">Type of subscriber to remove listener from.</typeparam>
        /// <typeparam name="TEventData">Type of event data.</typeparam>
        /// <param name="category">Category for the event.</param>
        /// <param name="handler">Event handler to add.</param>
        public void RemoveListener<TSubscriber, TEventData>(string category, EventHandler<TEventData> handler)
            where TSubscriber : FeedServiceClient.Subscriber
            where TEventData : FeedServiceClient.FeedEventData
        {
            FeedServiceClient.Subscriber subscriber;
            if (!subscribersByType.TryGetValue(typeof(TSubscriber), out subscriber))
            {
                this.log.Error("No subscriber found for type: {0}", typeof(TSubscriber));
                return;
            }

            subscriber.RemoveListener<TEventData>(category, handler);
        }

        /// <summary>
        /// Gets the enumerator for this collection.
        /// </summary>
        /// <returns>Enumerator for this collection</returns>
        public IEnumerator<FeedServiceClient.Subscriber> GetEnumerator()
        {
            // This enumerates the live dictionary values, so adding or removing subscribers while
            // iterating makes the enumerator throw.
            foreach (FeedServiceClient.Subscriber subscriber in this.subscribersByType.Values)
            {
                yield return subscriber;
            }
        }

        /// <summary>
        /// Gets the enumerator for this collection.
        /// </summary>
        /// <returns>Enumerator for this collection</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
