/*
 * Feed subscriber for the "rally" category on the persistent channel, which carries create,
 * destroy and engage events. It maps that category to a history amount data ID. Subscribing and
 * unsubscribing go through RallyService, and any failure is logged and then thrown again rather
 * than swallowed.
 */
using System;
using GameShared;
using Turbine;
using Turbine.Threading.Tasks;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using System.Collections.Generic;
using RallyServiceClient;

namespace GameClient
{
    public class RallyPersistentSubscriber : FeedServiceClient.Subscriber
    {
        public static readonly string RallyCategory = "rally";
        /// <summary>
        /// Obtained through GetOrCreate with a fixed key, so every use of this key shares the same
        /// DataID.
        /// </summary>
        public static readonly DataID RallyHistoryAmountID = DataID.GetOrCreate("Feed_RallyHistoryAmount");

        private static readonly string[] categories = { RallyCategory };

        /// <summary>
        /// Maps the only category to the history amount ID; the non-persistent subscriber's map is
        /// empty.
        /// </summary>
        private static readonly IDictionary<string, DataID> historyAmountIDsByCategory =
            new Dictionary<string, DataID>
            {
                { RallyCategory, RallyHistoryAmountID }
            };
        
        public RallyPersistentSubscriber(GameConstantTable gameConstantTable, IUnityTaskScheduler taskScheduler, ILogManager logManager) 
            : base(gameConstantTable, taskScheduler, logManager)
        {
            // All three event types share the rally category and are registered when the
            // subscriber is built.
            RegisterEventType<RallyCreateEvent>(RallyCategory);
            RegisterEventType<RallyDestroyEvent>(RallyCategory);
            RegisterEventType<RallyEngageEvent>(RallyCategory);

         }

        protected override string[] Categories
        {
            get { return categories; }
        }

        protected override IDictionary<string, DataID> HistoryAmountIDsByCategory
        {
            get { return historyAmountIDsByCategory; }
        }

        protected override IPromise SubscribeDeferred(Guid commandID)
        {
            // RallyService is looked up from the current service provider on every call; errors
            // are logged and thrown again.
            return ServiceProvider.Current.GetRequiredService<RallyService>()
                .RallyPersistentSubscribeDeferred(commandID)
                .Catch(ex =>
                {
                    log.Error("Failed To Subscribe to Rally: {0}", ex);
                    throw ex;
                });
        }

        protected override IPromise UnsubscribeDeferred(Guid commandID)
        {
            // Ends the persistent rally subscription for the given command ID and passes any error
            // on after logging it.
            return ServiceProvider.Current.GetRequiredService<RallyService>()
                .RallyPersistentUnsubscribeDeferred(commandID)
                .Catch(ex =>
                {
                    log.Error("Failed To Subscribe to Rally: {0}", ex);
                    throw ex;
                });
        }
    }
}
