/*
 * Owns the four chat feeds a player can receive (kingdom, vassal, liege and full allegiance), each
 * backed by its own subscriber, and exposes them to UI code as Channel values. InitializeDeferred
 * waits for the player's home, binds to the player's allegiance, and subscribes the kingdom,
 * vassal and allegiance feeds once connected. The liege feed is subscribed separately whenever the
 * bound liege ID becomes non-empty. After a subscription completes, the matching Subscribed
 * handler requests that feed's history, and a GetEventsReceived for a feed's category is relayed
 * as a ChannelReset event so listeners can rebuild that channel.
 */
using System;
using Turbine.Bindings;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using ServiceClients;
using FeedServiceClient;
using ChatServiceClient;
using GameShared;
using GameClient.Allegiance;
using Turbine;

namespace GameClient
{
	public class ChatFeed : IDisposable
	{
		#region Bindings
		
		/// <summary>
		/// Binding target for the write-only LiegeId property; SetupAllegianceBinding ties it to
		/// the allegiance model's LiegeID.
		/// </summary>
		public static readonly IBindingTarget LiegeIdProperty = PropertyBindingTarget.Register<ChatFeed>("LiegeId");
		
		#endregion
		
		/// <summary>
		/// Mapping used by the listener and reset methods: Kingdom goes to the kingdom subscriber,
		/// LowerAllegiance to vassal, UpperAllegiance to liege and FullAllegiance to allegiance.
		/// Invalid has no subscriber.
		/// </summary>
		public enum Channel
		{
			Invalid,
			Kingdom,
			UpperAllegiance,
			LowerAllegiance,
			FullAllegiance
		}

		public class ChannelResetEventArgs : EventArgs
		{
			private readonly Channel channel;

			public ChannelResetEventArgs (Channel channel)
			{
				this.channel = channel;
			}

			public Channel Channel { get { return channel; } }
		}


		/// <summary>
		/// Resolved from the service provider on every access, so ChatFeed must be registered
		/// before anything reads this.
		/// </summary>
		public static ChatFeed Current { get { return ServiceProvider.Current.GetRequiredService<ChatFeed> (); } }
		
		private ILogger log;
		private FeedServiceClient.FeedService feedService;

		private KingdomChatSubscriber kingdomChatSubscriber;
		private VassalChatSubscriber vassalChatSubscriber;
		private LiegeChatSubscriber liegeChatSubscriber;
		private AllegianceChatSubscriber allegianceChatSubscriber;


		/// <summary>
		/// Replaced each time SetupAllegianceBinding runs; holds the LiegeId binding to the
		/// allegiance model.
		/// </summary>
		public BindingsCollection bindingsCollection;
		private AllegianceModel allegianceModel;

		public event EventHandler<ChannelResetEventArgs> ChannelReset;

		public ChatFeed (FeedServiceClient.FeedService feedService, AllegianceModel allegianceModel, IUnityTaskScheduler unityTaskScheduler, ILogManager logManager)
		{
			this.log = logManager.GetLogger<ChatFeed>();
			// Must be assigned before the subscribers below are built, since they receive this
			// field rather than the constructor parameter.
			this.taskScheduler = unityTaskScheduler;
			this.feedService = feedService;
			this.allegianceModel = allegianceModel;

			GameConstantTable gameConstantTable = GameShared.StaticDataProvider.Get<GameConstantTable>();
			this.kingdomChatSubscriber = new KingdomChatSubscriber(gameConstantTable, taskScheduler, logManager);
			this.vassalChatSubscriber = new VassalChatSubscriber(gameConstantTable, taskScheduler, logManager);
			this.liegeChatSubscriber = new LiegeChatSubscriber(gameConstantTable, taskScheduler, logManager);
			this.allegianceChatSubscriber = new AllegianceChatSubscriber(gameConstantTable, taskScheduler, logManager);

			// Each subscriber gets its own pair of handlers, so history requests and channel
			// resets carry the right category and Channel.
			this.kingdomChatSubscriber.GetEventsReceived += this.KingdomChatSubscriber_GetEventsReceived;
			this.vassalChatSubscriber.GetEventsReceived += this.VassalChatSubscriber_GetEventsReceived;
			this.liegeChatSubscriber.GetEventsReceived += this.LiegeChatSubscriber_GetEventsReceived;
			this.allegianceChatSubscriber.GetEventsReceived += this.AllegianceChatSubscriber_GetEventsReceived;

			this.kingdomChatSubscriber.Subscribed += this.KingdomChatSubscriber_Subscribed;
			this.vassalChatSubscriber.Subscribed += this.VassalChatSubscriber_Subscribed;
			this.liegeChatSubscriber.Subscribed += this.LiegeChatSubscriber_Subscribed;
			this.allegianceChatSubscriber.Subscribed += this.AllegianceChatSubscriber_Subscribed;
		}

		/// <summary>
		/// Write-only sink for the binding: every value pushed in is handled by LiegeIdChanged.
		/// </summary>
		public Guid LiegeId { set { this.LiegeIdChanged(value); } }

		/// <summary>
		/// Routes the handler to the subscriber for the channel. It logs and returns false for
		/// Invalid or any unmapped value, and also when the subscriber throws, so subscriber
		/// exceptions are logged here rather than propagated to the caller.
		/// </summary>
		public bool TryAddListener<TFeedEventData>(Channel channel, EventHandler<TFeedEventData> handler) 
			where TFeedEventData : FeedEventData
		{
			try
			{
				switch (channel)
				{
					case Channel.Kingdom:
						this.kingdomChatSubscriber.AddListener<TFeedEventData>(KingdomChatSubscriber.ChatCategory, handler);
						return true;
					case Channel.LowerAllegiance:
						this.vassalChatSubscriber.AddListener<TFeedEventData>(VassalChatSubscriber.ChatCategory, handler);
						return true;
					case Channel.UpperAllegiance:
						this.liegeChatSubscriber.AddListener<TFeedEventData>(LiegeChatSubscriber.ChatCategory, handler);
						return true;
					case Channel.FullAllegiance:
						this.allegianceChatSubscriber.AddListener<TFeedEventData>(AllegianceChatSubscriber.ChatCategory, handler);
						return true;
					default:
						log.Error("Invalid channel {0}", channel);
						return false;
				}
			}
			catch (Exception ex)
			{
				log.Error("Failed to add listener: {0}", ex);
				return false;
			}
		}

		/// <summary>
		/// Mirror of TryAddListener, with the same channel mapping and the same false-on-error
		/// contract.
		/// </summary>
		public bool TryRemoveListener<TFeedEventData>(Channel channel, EventHandler<TFeedEventData> handler) 
			where TFeedEventData : FeedEventData
		{
			try
			{
				switch (channel)
				{
					case Channel.Kingdom:
						this.kingdomChatSubscriber.RemoveListener<TFeedEventData>(KingdomChatSubscriber.ChatCategory, handler);
						return true;
					case Channel.LowerAllegiance:
						this.vassalChatSubscriber.RemoveListener<TFeedEventData>(VassalChatSubscriber.ChatCategory, handler);
						return true;
					case Channel.UpperAllegiance:
						this.liegeChatSubscriber.RemoveListener<TFeedEventData>(LiegeChatSubscriber.ChatCategory, handler);
						return true;
					case Channel.FullAllegiance:
						this.allegianceChatSubscriber.RemoveListener<TFeedEventData>(AllegianceChatSubscriber.ChatCategory, handler);
						return true;
					default:
						log.Error("Invalid channel {0}", channel);
						return false;
				}
			}
			catch (Exception ex)
			{
				log.Error("Failed to remove listener: {0}", ex);
				return false;
			}
		}

		/// <summary>
		/// Set on the first pass through InitializeDeferred's continuation and returned on later
		/// passes, so subscription to the three feeds is started only once.
		/// </summary>
		private IPromise initializationPromise;
		private IUnityTaskScheduler taskScheduler;

		public IPromise InitializeDeferred ()
		{
			// Wait until the player's home is known, then subscribe to all of the required feeds
			return PlayerModel.Current.PlayerHomePromise.ThenWaitFor (() =>
            {
                if (this.initializationPromise != null)
                {
                    return this.initializationPromise;
                }
                
                // An empty PlayerID sends the code through GetMyAllegianceDeferred, and the
                // binding is set up once that resolves. In both branches, feed subscription starts
                // without waiting for the binding.
                if(allegianceModel.MyAllegiance.PlayerID != Guid.Empty)
                {
			        this.SetupAllegianceBinding();
                }
                else
                {
			        this.allegianceModel.GetMyAllegianceDeferred()
			            .Then(myAllegiance =>
			            {
					        this.SetupAllegianceBinding();
			            });
                }
				
				this.initializationPromise = this.SubscribeToFeedDeferred();
				return this.initializationPromise;
			});
		}

        private void SetupAllegianceBinding()
        {
   		    this.log.Debug("Liege ID = {0}", this.allegianceModel.MyAllegiance.LiegeID);
			// Builds a new collection on each call; the binding is made against the MyAllegiance
			// object that is current at this call.
			this.bindingsCollection = new BindingsCollection(this);
			var bindingBase = Binding.Create(this.allegianceModel.MyAllegiance, "LiegeID");
			this.bindingsCollection.SetBinding(LiegeIdProperty, bindingBase);
        }

		private void LiegeIdChanged (Guid liegeId)
		{
			this.log.Trace("Liege ID changed {0}", liegeId);
			// Only a non-empty liege ID triggers a liege chat subscription; an empty ID leaves any
			// existing liege subscription as it is.
			if (liegeId != Guid.Empty)
			{
				this.log.Trace("Subscribing to liege chat");
				this.feedService.SubscribeDeferred(this.liegeChatSubscriber).Catch(ex =>
				{
					this.log.Error("Failed to subscribe to liege chat: {0}", ex);
				});
			}
		}

		private IPromise SubscribeToFeedDeferred ()
		{
            this.log.Trace("Subscribing to kingdom and vassal chat");
			// The connection is ensured first, then the three subscriptions start together on the
			// Unity task scheduler. Each logs its own failure without rethrowing, so one failed
			// feed does not stop the others being attempted.
			return this.feedService.EnsureConnectedDeferred().ThenWaitFor(this.taskScheduler, () =>
			{
				return Deferred.WhenAll(
					this.feedService.SubscribeDeferred(this.kingdomChatSubscriber).Catch(ex =>
					{
						this.log.Error("Failed to subscribe to kingdom chat: {0}", ex);
					}),
					this.feedService.SubscribeDeferred(this.vassalChatSubscriber).Catch(ex =>
					{
						this.log.Error("Failed to subscribe to vassal chat: {0}", ex);
					}),
					this.feedService.SubscribeDeferred(this.allegianceChatSubscriber).Catch(ex =>
					{
						this.log.Error("Failed to subscribe to allegiance chat: {0}", ex);
					})
				);
			});
		}

		public void Dispose ()
		{
		}

		/// <summary>
		/// Requests history for all four categories at once, including liege, whichever feeds have
		/// subscribed; each failure is logged per feed.
		/// </summary>
		public IPromise GetPreviousMessagesDeferred ()
		{
			this.log.Trace("Requesting all chat history");
			return Deferred.WhenAll(
				this.feedService.RequestHistoryDeferred(KingdomChatSubscriber.ChatCategory, this.kingdomChatSubscriber).Catch(ex =>
				{
					this.log.Error("Failed to request history for kingdom chat: {0}", ex);
				}),
				this.feedService.RequestHistoryDeferred(VassalChatSubscriber.ChatCategory, this.vassalChatSubscriber).Catch(ex =>
				{
					this.log.Error("Failed to request history for vassal chat: {0}", ex);
				}),
				this.feedService.RequestHistoryDeferred(LiegeChatSubscriber.ChatCategory, this.liegeChatSubscriber).Catch(ex =>
				{
					this.log.Error("Failed to request history for liege chat: {0}", ex);
				}),
				this.feedService.RequestHistoryDeferred(AllegianceChatSubscriber.ChatCategory, this.allegianceChatSubscriber).Catch(ex =>
				{
					this.log.Error("Failed to request history for allegiance chat: {0}", ex);
				}));
		}

		private void KingdomChatSubscriber_GetEventsReceived (object sender, GetEventsEventArgs e)
		{
			// The category check filters out events for any other category this subscriber might
			// report.
			if (e.Category == KingdomChatSubscriber.ChatCategory)
			{
				this.OnChannelReset(new ChannelResetEventArgs(Channel.Kingdom));
			}
		}

		private void VassalChatSubscriber_GetEventsReceived (object sender, GetEventsEventArgs e)
		{
			if (e.Category == VassalChatSubscriber.ChatCategory)
			{
				this.OnChannelReset(new ChannelResetEventArgs(Channel.LowerAllegiance));
			}
		}

		private void LiegeChatSubscriber_GetEventsReceived (object sender, GetEventsEventArgs e)
		{
			if (e.Category == LiegeChatSubscriber.ChatCategory)
			{
				this.OnChannelReset(new ChannelResetEventArgs(Channel.UpperAllegiance));
			}
		}

		private void AllegianceChatSubscriber_GetEventsReceived (object sender, GetEventsEventArgs e)
		{
			if (e.Category == AllegianceChatSubscriber.ChatCategory)
			{
				this.OnChannelReset(new ChannelResetEventArgs(Channel.FullAllegiance));
			}
		}

		/// <summary>
		/// Requesting history on every Subscribed event means a feed's history is reloaded after
		/// each successful subscription.
		/// </summary>
		private void KingdomChatSubscriber_Subscribed (object sender, EventArgs e)
		{
			this.log.Trace("Kingdom chat subscribed; requesting history");
			this.feedService.RequestHistoryDeferred(KingdomChatSubscriber.ChatCategory, this.kingdomChatSubscriber).Catch(ex =>
			{
				this.log.Error("Failed to request history for kingdom chat: {0}", ex);
			});
		}

		private void VassalChatSubscriber_Subscribed (object sender, EventArgs e)
		{
			this.log.Trace("Vassal chat subscribed; requesting history");
			this.feedService.RequestHistoryDeferred(VassalChatSubscriber.ChatCategory, this.vassalChatSubscriber).Catch(ex =>
			{
				this.log.Error("Failed to request history for vassal chat: {0}", ex);
			});
		}

		private void LiegeChatSubscriber_Subscribed (object sender, EventArgs e)
		{
			this.log.Trace("Liege chat subscribed; requesting history");
			this.feedService.RequestHistoryDeferred(LiegeChatSubscriber.ChatCategory, this.liegeChatSubscriber).Catch(ex =>
			{
				this.log.Error("Failed to request history for liege chat: {0}", ex);
			});
		}

		private void AllegianceChatSubscriber_Subscribed (object sender, EventArgs e)
		{
			this.log.Trace("Allegiance chat subscribed; requesting history");
			this.feedService.RequestHistoryDeferred(AllegianceChatSubscriber.ChatCategory, this.allegianceChatSubscriber).Catch(ex =>
			{
				this.log.Error("Failed to request history for allegiance chat: {0}", ex);
			});
		}
		
		private void OnChannelReset(ChannelResetEventArgs e)
		{
			// Copying the delegate to a local stops a handler removed on another thread, between
			// the null check and the call, from causing a null invocation.
			var handler = this.ChannelReset;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
