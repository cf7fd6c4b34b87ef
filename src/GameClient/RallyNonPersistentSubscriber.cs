/*
 * Feed subscriber for the "rally" category on the non-persistent channel, which carries join and
 * leave events. Subscribing and unsubscribing go through RallyService, and any failure is logged
 * and then thrown again rather than swallowed.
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
    public class RallyNonPersistentSubscriber : FeedServiceClient.Subscriber
    {
        public static readonly string RallyCategory = "rally";
        
        private static readonly string[] categories = { RallyCategory };

        /// <summary>
        /// Left empty, so this subscriber gives no history amount for its category, unlike the
        /// persistent subscriber.
        /// </summary>
        private static readonly IDictionary<string, DataID> historyAmountIDsByCategory =
           new Dictionary<string, DataID>();
        
        public RallyNonPersistentSubscriber(GameConstantTable gameConstantTable, IUnityTaskScheduler taskScheduler, ILogManager logManager) 
            : base(gameConstantTable, taskScheduler, logManager)
        {
            // The event types are registered under the rally category when the subscriber is
            // built, before any subscribe call.
            RegisterEventType<RallyJoinEvent>(RallyCategory);
            RegisterEventType<RallyLeaveEvent>(RallyCategory);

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
            // RallyService is looked up from the current service provider on every call instead of
            // being stored.
            return ServiceProvider.Current.GetRequiredService<RallyService>()
                .RallyNonPersistentSubscribeDeferred(commandID)
                .Catch(ex =>
                {
                    log.Error("Failed To Subscribe to Rally: {0}", ex);
                    throw ex;
                });
        }

        protected override IPromise UnsubscribeDeferred(Guid commandID)
        {
            // Ends the non-persistent rally subscription for the given command ID and passes any
            // error on after logging it.
            return ServiceProvider.Current.GetRequiredService<RallyService>()
                .RallyNonPersistentUnsubscribeDeferred(commandID)
                .Catch(ex =>
                {
                    log.Error("Failed To Subscribe to Rally: {0}", ex);
                    throw ex;
                });
        }
    }
}
