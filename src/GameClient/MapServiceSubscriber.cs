/*
 * Subscribes the client to the map service feed for four categories: march, node, seat-of-power
 * and system events. The constructor maps each category to the event types it carries, and the
 * system category is given two types. History amounts are configured only for the seat-of-power
 * and system categories. Subscribing waits for the map search cache's first load and then uses a
 * search area centred on the player's home. Both subscribe and unsubscribe log failures and
 * rethrow them, so callers still see the rejection.
 */
using FeedServiceClient;
using GameShared;
using MapServiceClient;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using System;
using System.Collections.Generic;
using GameClient.SeatsOfPower.FeedEvents;
using Turbine;

namespace GameClient
{
    public class MapServiceSubscriber : Subscriber
    {
        public static readonly string MarchCategory = "march";
        public static readonly string NodeCategory = "node";
        public static readonly string SopCategory = "sop";
        public static readonly string SystemCategory = "system";

        public static readonly DataID SopHistoryAmountID = DataID.GetOrCreate("Feed_MapServiceSopHistoryAmount");
        public static readonly DataID SystemHistoryAmountID = DataID.GetOrCreate("Feed_MapServiceSystemHistoryAmount");

        private static readonly string[] categories = new[]
        {
            MarchCategory,
            NodeCategory,
            SopCategory,
            SystemCategory,
        };

        /// <summary>
        /// The march and node categories have no entry here, so they get no history amount ID.
        /// </summary>
        private static readonly IDictionary<string, DataID> historyAmountIDsByCategory = new Dictionary<string, DataID>()
        {
            {SopCategory, SopHistoryAmountID},
            {SystemCategory, SystemHistoryAmountID}
        };

        public MapServiceSubscriber(GameConstantTable gameConstantsTable, IUnityTaskScheduler taskScheduler, ILogManager logManager) : base(gameConstantsTable, taskScheduler, logManager)
        {
            RegisterEventType<MarchChanged>(MarchCategory);
            RegisterEventType<NodeChanged>(NodeCategory);
            RegisterEventType<SeatOfPowerOwnerChanged>(SopCategory);
            RegisterEventType<SystemEvent>(SystemCategory);
            RegisterEventType<RawSystemEvent>(SystemCategory);
        }

        protected override string[] Categories
        {
            get { return categories; }
        }

        protected override IDictionary<string, DataID> HistoryAmountIDsByCategory
        {
            get { return historyAmountIDsByCategory; }
        }

        /// <summary>
        /// Subscribing is chained after InitialLoadPromise because the search area comes from the
        /// cache. ExpandSearchArea is called with the player's home location before the request is
        /// built.
        /// </summary>
        protected override IPromise SubscribeDeferred(Guid commandID)
        {
            var mapCache = Turbine.ServiceProvider.Current.GetRequiredService<MapSearchCache>();
            return mapCache.InitialLoadPromise.ThenWaitFor(() =>
            {
                var searchArea = mapCache.ExpandSearchArea(PlayerModel.Current.MapHome.location);
                var categoryList = new List<string>(Categories);
                var mapService = Turbine.ServiceProvider.Current.GetRequiredService<IMapService>();
                return mapService.SubscribeToMapFeedDeferred(commandID, categoryList, searchArea);
            }).Catch(ex =>
            {
                log.Error("Failed To subscribe to MapService: {0}", ex);
                // Rethrowing keeps the returned promise rejected after logging, instead of turning
                // the failure into success.
                throw ex;
            });
        }

        /// <summary>
        /// Unsubscribing does not wait on the map cache. It passes the same category list as the
        /// subscription.
        /// </summary>
        protected override IPromise UnsubscribeDeferred(Guid commandID)
        {
            var categoryList = new List<string>(Categories);
            var mapService = Turbine.ServiceProvider.Current.GetRequiredService<IMapService>();
            
            return mapService.UnsubscribeFromMapFeedDeferred(commandID, categoryList)
                .Catch(ex =>
            {
                log.Error("Failed To unsubscribe from MapService: {0}", ex);
                throw ex;
            });
        }
    }
}
