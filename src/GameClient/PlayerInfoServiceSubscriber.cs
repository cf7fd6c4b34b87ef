/*
 * Subscribes the client to the player info feed. Each feed event type belongs to one of five
 * categories, and each category has a history-amount data ID. The constructor registers the event
 * types under their categories. The two overridden properties expose the shared static category
 * list and the ID map. The deferred subscribe and unsubscribe methods send the whole category list
 * to the PlayerInfoService under the caller's command ID. On failure they log the error and
 * rethrow it, so the returned promise still fails.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Linq.Expressions;

using Turbine;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using GameShared;
using PlayerInfoServiceClient;
using Avro.IO;
using Avro;

namespace GameClient
{
	public class PlayerInfoServiceSubscriber : FeedServiceClient.Subscriber
	{
		public static readonly string CombatCategory = "combat";
		public static readonly string GatheringCategory = "gathering";
		public static readonly string ScoutingCategory = "scouting";
		public static readonly string SopCategory = "sop";
		public static readonly string SystemCategory = "system";

		public static readonly DataID CombatHistoryAmountID = DataID.GetOrCreate("Feed_PlayerInfoCombatHistoryAmount");
		public static readonly DataID GatheringHistoryAmountID = DataID.GetOrCreate("Feed_PlayerInfoGatheringHistoryAmount");
		public static readonly DataID ScoutingHistoryAmountID = DataID.GetOrCreate("Feed_PlayerInfoScoutingHistoryAmount");
		public static readonly DataID SopHistoryAmountID = DataID.GetOrCreate("Feed_PlayerInfoSopHistoryAmount");
		public static readonly DataID SystemHistoryAmountID = DataID.GetOrCreate("Feed_PlayerInfoSystemHistoryAmount");

		/// <summary>
		/// Every category in this array has a key in the map below, so looking up the ID for any
		/// listed category succeeds.
		/// </summary>
		private static readonly string[] categories = new string[] { CombatCategory, GatheringCategory, ScoutingCategory, SopCategory, SystemCategory };
		private static readonly IDictionary<string, DataID> historyAmountIDsByCategory = new Dictionary<string, DataID>()
		{
			{ CombatCategory, CombatHistoryAmountID },
			{ GatheringCategory, GatheringHistoryAmountID },
			{ ScoutingCategory, ScoutingHistoryAmountID },
			{ SopCategory, SopHistoryAmountID },
			{ SystemCategory, SystemHistoryAmountID }
		};

		/// <summary>
		/// Categories can hold several event types: combat gets three, gathering one, scouting two,
		/// sop three and system five, for fourteen registrations in all.
		/// </summary>
		public PlayerInfoServiceSubscriber(GameConstantTable gameConstantsTable, IUnityTaskScheduler taskScheduler, ILogManager logManager) : base(gameConstantsTable, taskScheduler, logManager)
		{
			RegisterEventType<PvECombatEvent>(CombatCategory);
			RegisterEventType<PvPCombatEvent>(CombatCategory);
			RegisterEventType<PvPShieldedEvent>(CombatCategory);
			RegisterEventType<GatherEvent>(GatheringCategory);
			RegisterEventType<ScoutingTargetEvent>(ScoutingCategory);
			RegisterEventType<ScoutReportEvent>(ScoutingCategory);
			RegisterEventType<GameClient.SeatsOfPower.FeedEvents.SeatOfPowerTitleChanged>(SopCategory);
			RegisterEventType<SoPPvECombatEvent>(SopCategory);
			RegisterEventType<SoPPvPCombatEvent>(SopCategory);
			RegisterEventType<KingdomRenameAcceptedEvent>(SystemCategory);
			RegisterEventType<KingdomRenameRejectedEvent>(SystemCategory);
			RegisterEventType<AllegianceRetagAcceptedEvent>(SystemCategory);
			RegisterEventType<AllegianceRetagRejectedEvent>(SystemCategory);
			RegisterEventType<NewPlayerEvent>(SystemCategory);
		}

		/// <summary>
		/// Returns the shared static array itself. Both deferred methods copy it into a new list
		/// before handing it to the service.
		/// </summary>
		protected override string[] Categories
		{
			get
			{
				return categories;
			}
		}

		protected override IDictionary<string, DataID> HistoryAmountIDsByCategory
		{
			get
			{
				return historyAmountIDsByCategory;
			}
		}

		/// <summary>
		/// Requests all five categories in one call. The service is resolved from
		/// ServiceProvider.Current on each call rather than held in a field.
		/// </summary>
		protected override IPromise SubscribeDeferred(Guid commandID)
		{
			List<string> unsubscribedCategories = new List<string>(Categories);
			PlayerInfoService client = ServiceProvider.Current.GetRequiredService<PlayerInfoService>();
			return client.SubscribeToPlayerFeedDeferred(commandID, unsubscribedCategories)
				.Catch(ex => {
					log.Error("Failed To subscribe to PlayerInfoService: {0}", ex);

					// re-throw the exception so that other error handling gets triggered (e.g. Retries, Restarts, GlobalError, etc.)
					throw ex;
				});
		}

		/// <summary>
		/// Mirrors SubscribeDeferred and releases the full category list, not only the categories
		/// that were actually subscribed, under the given command ID.
		/// </summary>
		protected override IPromise UnsubscribeDeferred(Guid commandID)
		{
			List<string> subscribedCategories = new List<string>(Categories);
			PlayerInfoService client = ServiceProvider.Current.GetRequiredService<PlayerInfoService>();
			return client.UnsubscribeFromPlayerFeedDeferred(commandID, subscribedCategories)
				.Catch(ex => {
					log.Error("Failed To unsubscribe from PlayerInfoService: {0}", ex);

					// re-throw the exception so that other error handling gets triggered (e.g. Retries, Restarts, GlobalError, etc.)
					throw ex;
				});
		}
	}
}
