using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine.ComponentModel;
using Turbine.Json;
using Turbine.Mgp.Accounts;
using Turbine.Net.WebSockets;
using Turbine.Threading.Deferrable;
using GameShared;
using GameShared.Map;
using Turbine;

namespace FeedServiceClient
{
	/// <summary>
	/// Forms the delegate for a feed subscriber callback method.
	/// </summary>
	/// <param name="data">Messsage body received from the server.</param>
	/// <param name="feedId">ID of the feed that the message was received from.</param>
	/// <param name="category">Feed category for the message. Optional.</param>
	public delegate void FeedMessageHandler(JToken data, Guid feedId, string category);


	/// <summary>
	/// Represents a feed subscriber.
	/// </summary>
	public interface IFeedSubscriber
	{
		Guid FeedId { get; }
		string Category { get; }
		/// <summary>
		/// Whether an explicit subscribe is needed before messages arrive on this feed.
		/// </summary>
		bool RequiresSubscribe { get; }
		bool RestrictLocation { get; }
		void OnMessage(JToken data, Guid feedId, string category);
		void OnFirstConnect();
		void OnConnect();
		void OnDisconnect();
		void OnError(int statusCode, string errorCode);
		Guid Subscribe();
		Guid Unsubscribe();
	}

	/// <summary>
	/// Represents a feed subscriber whose feed needs to be looked up by the service
	/// when subscribing.
	/// </summary>
	public interface INamedFeedSubscriber : IFeedSubscriber, IDisposable
	{
		new Guid FeedId { get; set; }
		string FeedName { get; }
		void OnGetEvents();
	}

	/// <summary>
	/// Represents a multiplexed feed subscriber whose feed needs to be looked up by the service
	/// when subscribing.
	/// </summary>
	public interface IMultiNamedFeedSubscriber : INamedFeedSubscriber
	{
		void OnFirstConnectWithNameAndId(string feedName, Guid feedId, string category);
	}

	/// <summary>
	/// Represents a subscriber.
	/// </summary>
	internal interface ISubscriber
	{
		string[] Categories { get; }
		SubscriptionInfo Subscription { get; }

		/// <summary>
		/// Returns false when the category has no history amount configured.
		/// </summary>
		bool TryGetHistoryAmountID(string category, out DataID id);
		void OnMessage(string category, JToken data);
		void OnGetEvents(string category);
		void OnGetEventsCompleted(string category);
		void OnConnect(SubscriptionInfo subscription);
		void OnDisconnect();
		IPromise SubscribeDeferred(Guid commandID);
		IPromise UnsubscribeDeferred(Guid commandID);
	}
}
