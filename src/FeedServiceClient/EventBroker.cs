using System;
using System.Timers;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using Newtonsoft.Json.Linq;

namespace FeedServiceClient
{
	/// <summary>
	/// Keeps all the logic of propagating messages to Subscribers and handling
	/// subscribe/unsubscribe acks.
	/// </summary>
	class EventBroker
	{
		/// <summary>
		/// Message type for subscribe messages.
		/// </summary>
		public const string SubscribeType = "subscribe";
		/// <summary>
		/// Message type for bulk-subscribe messages.
		/// </summary>
		public const string BulkSubscribeType = "bulk-subscribe";
		/// <summary>
		/// Message type for unsubscribe messages.
		/// </summary>
		public const string UnsubscribeType = "unsubscribe";
		/// <summary>
		/// Message type for bulk-unsubscribe messages.
		/// </summary>
		public const string BulkUnsubscribeType = "bulk-unsubscribe";
		/// <summary>
		/// Message type for disconnect messages.
		/// </summary>
		public const string DisconnectType = "disconnect";
		/// <summary>
		/// Message type for resynchronization messages.
		/// </summary>
		public const string GetEventsType = "get-events";

		/// <summary>
		/// Instance of the feed service client.
		/// </summary>
		private FeedService feedService;

		/// <summary>
		/// Instance of the Turbine logging.
		/// </summary>
		private ILogger log;

		/// <summary>
		/// Mapping of channels to subscribers.
		/// </summary>
		/// <remarks>
		/// Access is protected by locking during reads and writes.
		/// Reads and writes are serializable.
		/// </remarks>
		private IDictionary<Channel, IList<ISubscriber>> subscribersByChannel;

		/// <summary>
		/// Map of commands for which we are waiting to hear back from the feed service.
		/// The keys in the map are the command IDs.
		/// </summary>
		private IDictionary<Guid, ISubscriber> pendingSubscribers;

		/// <summary>
		/// List of current subscribers. A subscriber is current when it is disconnected but
		/// awaiting resubscription, or if it is already subscribed (and not pending an
		/// unsubscription).
		/// </summary>
		private IList<ISubscriber> currentSubscribers;

		/// <summary>
		/// Creates a new EventBroker.
		/// </summary>
		/// <param name="feedService">Feed Service client handling this broker.</param>
		/// <param name="logManager">Log manager for logging in this broker and related entities.</param>
		public EventBroker(FeedService feedService, ILogManager logManager)
		{
			this.feedService = feedService;
			this.log = logManager.GetLogger<EventBroker>();
			this.subscribersByChannel = new Dictionary<Channel, IList<ISubscriber>>();
			this.pendingSubscribers = new Dictionary<Guid, ISubscriber>();
			this.currentSubscribers = new List<ISubscriber>();
		}

		public event EventHandler<FeedFailureEventArgs> FeedFailed;

		/// <summary>
		/// Asynchronously subscribe the given subscriber. A Subscriber is added to the internal general
		/// subscription list for receiving messages of any type.
		/// </summary>
		/// <param name="subscriber">Subscriber to connect.</param>
		public IPromise SubscribeDeferred(ISubscriber subscriber)
		{
			// A null subscriber fails through the returned promise rather than throwing, so
			// callers see every error the same way.
			if (subscriber == null)
			{
				log.Error("Null subscriber provided");
				return Promise.FromException(new ArgumentNullException("subscriber"));
			}

			// Each request gets a fresh command ID; the server echoes it back as command_id and
			// TryHandleSubscriptionChange uses it to find this subscriber.
			Guid commandID = Guid.NewGuid();
			log.Trace("Adding pending subscription {0} {1}", commandID, subscriber);
			// The pending entry is added before the request is sent, because the server's reply
			// may arrive before SubscribeDeferred returns.
			lock (pendingSubscribers)
			{
				pendingSubscribers.Add(commandID, subscriber);
			}

			return subscriber.SubscribeDeferred(commandID)
				.Then(() => {
					// The subscriber becomes current only once the request succeeds; the pending
					// entry itself is removed when the control message arrives, not here.
					log.Trace("Adding current subscription {0}", subscriber);
					lock (currentSubscribers)
					{
						currentSubscribers.Add(subscriber);
					}
				})
				.Catch((Exception ex) => {
					// On failure no reply will come, so the pending entry is dropped here to keep
					// the map from growing.
					log.Trace("Removing pending subscription {0} {1}", commandID, subscriber);
					lock (pendingSubscribers)
					{
						pendingSubscribers.Remove(commandID);
					}
					// Failure is reported to FeedFailed listeners and then rethrown, so the
					// caller's promise is still rejected. ResubscribeWithRetry relies on this to
					// decide whether to retry.
					OnFeedFailed(new FeedFailureEventArgs("FeedSubscribe", ex));
					log.Error("Error subscribing {0}", subscriber);
					throw ex;
				});
		}

		/// <summary>
		/// Asynchronously unsubscribe the given subscriber. The Subscriber is removed from the internal
		/// general subscription list for receiving messages of any type. Note that the Subscriber
		/// may still be receiving messages after unsubscribing.
		/// </summary>
		/// <param name="subscriber">Subscriber to disconnect.</param>
		public IPromise UnsubscribeDeferred(ISubscriber subscriber)
		{
			if (subscriber == null)
			{
				log.Error("Null subscriber provided");
				return Promise.FromException(new ArgumentNullException("subscriber"));
			}

			// Works like SubscribeDeferred. The subscriber stays current until the server
			// confirms, so a disconnect in between still resubscribes it.
			Guid commandID = Guid.NewGuid();
			log.Trace("Adding pending unsubscription {0} {1}", commandID, subscriber);
			lock (pendingSubscribers)
			{
				pendingSubscribers.Add(commandID, subscriber);
			}

			return subscriber.UnsubscribeDeferred(commandID)
				.Then(() => {
					log.Trace("Removing current subscription {0}", subscriber);
					lock (currentSubscribers)
					{
						currentSubscribers.Remove(subscriber);
					}
				})
				.Catch((Exception ex) => {
					// Unlike a failed subscribe, a failed unsubscribe does not raise FeedFailed.
					log.Trace("Removing pending unsubscription {0} {1}", commandID, subscriber);
					lock (pendingSubscribers)
					{
						pendingSubscribers.Remove(commandID);
					}
					log.Error("Error unsubscribing {0}", subscriber);
					throw ex;
				});
		}

		/// <summary>
		/// Examines a message and determines whether the message is a control message;
		/// if so, it will be handled.
		/// </summary>
		/// <returns><c>true</c> if the given message was a control message, <c>false</c> otherwise.</returns>
		/// <param name="message">Message.</param>
		public bool TryHandleControlMessage(JObject message)
		{
			// Any error while parsing, such as missing data or a bad command_id, is logged and the
			// message is treated as not a control message.
			try
			{
				JToken typeToken;
				if (!message.TryGetValue("type", out typeToken))
				{
					log.Trace("TryHandleControlMessage ignoring message, does not have a type");
					return false;
				}
				// A present but non-string "type" throws here and ends in the catch below.
				string type = typeToken.Value<string>();

				log.Trace("Handling control message with type {0}", type);

				switch (type)
				{
					case SubscribeType:
						return TryHandleSubscriptionChange(message, true, false);

					case BulkSubscribeType:
						return TryHandleSubscriptionChange(message, true, true);

					case UnsubscribeType:
						return TryHandleSubscriptionChange(message, false, false);

					case BulkUnsubscribeType:
						return TryHandleSubscriptionChange(message, false, true);

					case DisconnectType:
						return TryHandleDisconnect(message);

					// A get-events reply returns false so the caller still passes it on as an
					// ordinary message.
					case GetEventsType:
						log.Trace("Received control message respose for type: {0}", type);
						return false;

					default:
						log.Trace("Unrecognized feed control message type: {0}", type);
						return false;
				}
			}
			catch (Exception ex)
			{
				log.Error("Error handling control message: {0}", ex);
				return false;
			}
		}

		/// <summary>
		/// Handles an in-progress result message.
		/// </summary>
		/// <param name="channel">Channel.</param>
		public void HandleGetEvents(Channel channel)
		{
			IList<ISubscriber> subscribers;
			// The outer lock covers only the lookup; delivery holds just the per-channel list
			// lock, so other channels are not blocked during callbacks.
			lock (subscribersByChannel)
			{
				if (!subscribersByChannel.TryGetValue(channel, out subscribers))
				{
					log.Trace("Failed to handle bulk message: no subscribers found for {0}", channel);
					return;
				}
			}

			lock (subscribers)
			{
				for (int i = 0; i < subscribers.Count; i++)
				{
					var subscriber = subscribers[i];
					// Each subscriber is isolated, so one throwing does not stop delivery to the
					// rest.
					try
					{
						log.Trace("Sending bulk message on {0} to {1}", channel, subscriber);
						subscriber.OnGetEvents(channel.Category);
					}
					catch (Exception ex)
					{
						log.Error("Error handling bulk message: {0}", ex);
					}
				}
			}

		}

		/// <summary>
		/// Handles a get events completed message.
		/// </summary>
		/// <param name="channel">Channel.</param>
		public void HandleGetEventsCompleted(Channel channel)
		{
			IList<ISubscriber> subscribers;
			lock (subscribersByChannel)
			{
				if (!subscribersByChannel.TryGetValue(channel, out subscribers))
				{
					log.Trace("Failed to handle bulk message: no subscribers found for {0}", channel);
					return;
				}
			}

			lock (subscribers)
			{
				for (int i = 0; i < subscribers.Count; i++)
				{
					var subscriber = subscribers[i];
					try
					{
						log.Trace("Finished sending bulk message on {0} to {1}", channel, subscriber);
						subscriber.OnGetEventsCompleted(channel.Category);
					}
					catch (Exception ex)
					{
						log.Error("Error handling bulk message: {0}", ex);
					}
				}
			}
		}

		/// <summary>
		/// Distributes the given message to subscribers (if any) of the message's
		/// type and feed ID.
		/// </summary>
		/// <returns><c>true</c> if the message was handled, <c>false</c> otherwise.</returns>
		/// <param name="channel">Channel.</param>
		/// <param name="message">Message.</param>
		public bool TryHandleMessage(Channel channel, JObject message)
		{
			IList<ISubscriber> subscribers;
			lock (subscribersByChannel)
			{
				if (!subscribersByChannel.TryGetValue(channel, out subscribers))
				{
					log.Trace("Failed to handle message: no subscribers found for {0}", channel);
					// False means no one listens on this channel; true is returned even if every
					// subscriber threw.
					return false;
				}
			}

			lock (subscribers)
			{
				for (int i = 0; i < subscribers.Count; i++)
				{
					var subscriber = subscribers[i];
					try
					{
						log.Trace("Sending message on {0} to {1}", channel, subscriber);
						subscriber.OnMessage(channel.Category, message);
					}
					catch (Exception ex)
					{
						log.Error("Error handling message: {0}", ex);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Disconnect all subscribers.
		/// </summary>
		public void DisconnectAllSubscribers()
		{
			log.Debug("DisconnectAllSubscribers");
			lock (currentSubscribers)
			{
				// Subscribers stay in currentSubscribers so ReconnectAllSubscribers can
				// resubscribe them later.
				DisconnectSubscribers(currentSubscribers);
			}
		}

		/// <summary>
		/// Reconnect all subscribers. Each is reconnected with its
		/// original set of channels.
		/// </summary>
		public void ReconnectAllSubscribers()
		{
			log.Debug("ReconnectSubscribers");
			List<ISubscriber> reconnectingSubscribers;
			lock (currentSubscribers)
			{
				// The list is copied and cleared first, because each successful SubscribeDeferred
				// adds the subscriber back to currentSubscribers.
				reconnectingSubscribers = new List<ISubscriber>(currentSubscribers);
				currentSubscribers.Clear();
			}

			lock (subscribersByChannel)
			{
				// The channel map is cleared so the subscribe acks rebuild it without duplicate
				// entries.
				subscribersByChannel.Clear();
			}

			ResubscribeWithRetry(reconnectingSubscribers);
		}

		/// <summary>
		/// Disconnect subscribers.
		/// </summary>
		/// <param name="subscribers">Subscribers to disconnect.</param>
		private void DisconnectSubscribers(IList<ISubscriber> subscribers)
		{
			log.Debug("DisconnectSubscribers");
			foreach (var subscriber in subscribers)
			{
				try
				{
					subscriber.OnDisconnect();
				}
				catch (Exception ex)
				{
					log.Error("Failed to disconnect {0}: {1}", subscriber, ex);
				}
			}
		}

		/// <summary>
		/// Attempts to resubscribe with a retry strategy. If a subscriber fails
		/// to resubscribe due to an internal problem the subscription will be
		/// attempted again until it succeeds or until a non-internal failure
		/// occurs, in which case it is logged and discarded.
		/// </summary>
		/// <param name="reconnectingSubscribers">Subscribers to reconnect.</param>
		private void ResubscribeWithRetry(IList<ISubscriber> reconnectingSubscribers)
		{
			// With nothing to resubscribe, no WhenAll is started and nothing is logged.
			if (reconnectingSubscribers.Count <= 0)
			{
				return;
			}

			var promises = new List<IPromise>();
			foreach (var subscriber in reconnectingSubscribers)
			{
				try
				{
					// Each retry calls SubscribeDeferred again, which makes a new command ID and
					// pending entry.
					var promise = new RetriablePromiseBuilder(() => SubscribeDeferred(subscriber))
						.WithCondition((Exception ex) => {
							var httpException = ex as HttpProblemException;
							// The HTTP error may arrive wrapped one level deep in another
							// exception.
							if (httpException == null) httpException = ex.InnerException as HttpProblemException;
							if (httpException == null)
							{
								log.Error("Failed to resubscribe {0}: {1}", subscriber, ex);
								// Throwing from the condition stops retrying; returning normally
								// allows another attempt.
								throw ex;
							}
							// Only 5xx server errors are retried; client errors fail at once.
							if (!httpException.HttpProblem.StatusCode.IsServerError())
							{
								log.Error("Error resubscribing {0}; {1}", subscriber, httpException);
								throw httpException;
							}
							log.Trace("Error resubscribing {0}; retrying \n{1}", subscriber, httpException);
						}).Build();
					promises.Add(promise);
				}
				catch (Exception ex)
				{
					log.Error("Failed to resubscribe {0}: {1}", subscriber, ex);
				}
			}

			// Results are only logged; nothing waits on this promise.
			Deferred.WhenAll(promises)
				.Then(() => {
					log.Trace("Resubscription complete");
				}).Catch((Exception ex) => {
					log.Error("Error reconnecting subscribers: {0}", ex);
				}
			);
		}

		/// <summary>
		/// Handles a disconnect message.
		/// </summary>
		/// <returns>The disconnect.</returns>
		/// <param name="message">Message.</param>
		private bool TryHandleDisconnect(JObject message)
		{
			var subscribers = new List<ISubscriber>();
			var disconnectedChannels = new List<Channel>();

			// Find subscribers and channels that are to be disconnected
			foreach (var token in message["data"]["feeds"])
			{
				var feedID = new Guid(token.Value<string>());
				lock (subscribersByChannel)
				{
					foreach (var keyValue in subscribersByChannel)
					{
						// A feed may have several category channels, so each matching channel is
						// collected.
						if (keyValue.Key.FeedID == feedID)
						{
							lock (keyValue.Value)
							{
								// A subscriber on several channels of the feed is added only
								// once, so it gets a single OnDisconnect and resubscribe.
								foreach (var channelSubscriber in keyValue.Value)
								{
									if (!subscribers.Contains(channelSubscriber)) subscribers.Add(channelSubscriber);
								}
							}
							disconnectedChannels.Add(keyValue.Key);
						}
					}
				}
			}

			// Callbacks run outside the map lock so a subscriber can call back into the broker
			// without deadlock.
			DisconnectSubscribers(subscribers);

			// Remove affected subscribers
			lock (subscribersByChannel)
			{
				foreach (var channel in disconnectedChannels)
				{
					subscribersByChannel.Remove(channel);
				}
			}

			// Each successful resubscribe adds the subscriber back to currentSubscribers.
			lock (currentSubscribers)
			{
				foreach (var subscriber in subscribers)
				{
					currentSubscribers.Remove(subscriber);
				}
			}

			// Resubscribe gracefully
			ResubscribeWithRetry(subscribers);

			// The disconnect message was handled successfully
			return true;
		}

		/// <summary>
		/// Handles a subscribe or unsubscribe message.
		/// </summary>
		/// <returns>The subscription change.</returns>
		/// <param name="message">Message.</param>
		/// <param name="isSubscribing"><c>true</c> if isSubscribing, <c>false</c> otherwise.</param>
		/// <param name="isBulk"><c>true</c> if message is a bulk message, <c>false</c> otherwise.</param>
		private bool TryHandleSubscriptionChange(JObject message, bool isSubscribing, bool isBulk)
		{
			var changeType = string.Format("{0}{1}",
				isBulk ? "bulk-" : string.Empty,
				isSubscribing ? "subscription" : "unsubscription");
			// A missing or malformed command_id throws and ends up returning false in
			// TryHandleControlMessage.
			var commandID = new Guid(message["data"].Value<string>("command_id"));

			log.Trace("Handling {0} response for {1}", changeType, commandID);

			ISubscriber subscriber;
			lock (pendingSubscribers)
			{
				if (!pendingSubscribers.TryGetValue(commandID, out subscriber))
				{
					log.Trace("No pending {0} found for command ID {1}", changeType, commandID);
					// Acks for commands not started here, or already handled, are left for the
					// caller.
					return false;
				}
			}

			IEnumerable<JToken> subscriptions;
			if (isBulk)
			{
				subscriptions = message["data"]["subscriptions"];
			}
			else
			{
				// A single change has its feed_id and categories at the message's top level.
				subscriptions = new JToken[] { message };
			}

			var subscriptionInfo = new SubscriptionInfo();
			foreach (var subscription in subscriptions)
			{
				log.Trace("Updating subscription for {0}", subscriber);
				UpdateFeedSubsciption(subscriber, subscription, isSubscribing, subscriptionInfo);
			}

			try
			{
				if (isSubscribing)
				{
					// OnConnect runs only after every channel is registered, so messages can reach
					// this subscriber from then on.
					subscriber.OnConnect(subscriptionInfo);
				}
				else
				{
					subscriber.OnDisconnect();
				}
			}
			catch (Exception ex)
			{
				log.Error("Error handling {0}: {1}", changeType, ex);
			}

			log.Trace("Removing pending {0} {1} {2}", changeType, commandID, subscriber);
			// The entry is removed even if the callback threw, so a repeated ack returns false.
			lock (pendingSubscribers)
			{
				pendingSubscribers.Remove(commandID);
			}

			return true;
		}

		/// <summary>
		/// Update the set of channels on which a particular Subscriber is
		/// subscribed as a result of an sub/unsub change. Adds the Subscriber
		/// to the subscriber list for subscription changes. 
		/// </summary>
		/// <param name="subscriber">Subscriber.</param>
		/// <param name="subscription">Subscription change.</param>
		/// <param name="subscribing"><c>true</c> if subscribing, <c>false</c> otherwise.</param>
		private void UpdateFeedSubsciption(ISubscriber subscriber, JToken subscription, bool subscribing, SubscriptionInfo subscriptionInfo)
		{
			var feedID = new Guid(subscription.Value<string>("feed_id"));
			foreach (var categoryToken in subscription["categories"])
			{
				var category = categoryToken.Value<string>();
				var channel = new Channel(feedID, category);

				if (subscribing)
				{
					// Without a latest event ID, the feed is recorded with no starting point.
					if (subscription["latest_event_ids"] != null && subscription["latest_event_ids"][category] != null)
					{
						Int64 eventID = subscription["latest_event_ids"][category].Value<Int64>();
						subscriptionInfo.AddFeed(category, feedID, eventID);
					}
					else
					{
						subscriptionInfo.AddFeed(category, feedID);
					}
					AddSubscriber(channel, subscriber);
				}
				else
				{
					RemoveSubscriber(channel, subscriber);
				}
			}
		}

		/// <summary>
		/// Associates a subscriber with a channel.
		/// </summary>
		/// <param name="channel">Channel.</param>
		/// <param name="subscriber">Subscriber.</param>
		private void AddSubscriber(Channel channel, ISubscriber subscriber)
		{
			log.Debug("AddSubscriber {0} {1}", channel, subscriber);
			IList<ISubscriber> subscribers;
			lock (subscribersByChannel)
			{
				// The channel list is created the first time a channel is used. Duplicates are not
				// checked, so a repeated ack adds the subscriber twice.
				if (!subscribersByChannel.TryGetValue(channel, out subscribers))
				{
					subscribers = new List<ISubscriber>();
					subscribersByChannel.Add(channel, subscribers);
				}
			}

			lock(subscribers)
			{
				subscribers.Add(subscriber);
			}
		}

		/// <summary>
		/// Dissociates a subscriber with a channel.
		/// </summary>
		/// <param name="channel">Channel.</param>
		/// <param name="subscriber">Subscriber.</param>
		private bool RemoveSubscriber(Channel channel, ISubscriber subscriber)
		{
			log.Debug("RemoveSubscriber {0} {1}", channel, subscriber);
			IList<ISubscriber> subscribers;
			lock (subscribersByChannel)
			{
				if (!subscribersByChannel.TryGetValue(channel, out subscribers))
				{
					log.Trace("Failed to remove subscriber: no subscribers found for {0}", channel);
					return false;
				}
			}

			lock(subscribers)
			{
				// An emptied list stays in the map, so TryHandleMessage still returns true for
				// that channel.
				return subscribers.Remove(subscriber);
			}
		}

		#region EventHandler invokers

		private void OnFeedFailed(FeedFailureEventArgs e)
		{
			// With no handlers attached, a failure is only logged by the caller.
			if (FeedFailed != null)
			{
				FeedFailed(this, e);
			}
		}

		#endregion
	}
}
