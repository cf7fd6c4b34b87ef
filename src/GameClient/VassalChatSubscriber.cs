/*
 * Sets up a feed Subscriber for vassal chat. It has one "chat" category, registered as ChatEvent,
 * with its own history-amount DataID. Subscribing goes through the allegiance service's vassal
 * subscription, which receives the base class's command ID and a list of the categories. A failure
 * is logged and rethrown from the Catch handler.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Turbine;
using Turbine.Threading.Tasks;
using Turbine.Logging;
using ServiceClients;
using FeedServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    public class VassalChatSubscriber : Subscriber
    {
        public static readonly string ChatCategory = "chat";
        /// <summary>
        /// The key the base class can use to find how much vassal chat history to request.
        /// </summary>
        public static readonly DataID ChatHistoryAmountID = DataID.GetOrCreate("Feed_VassalChatHistoryAmount");

        static readonly string[] categories = new string[] { ChatCategory };
        /// <summary>
        /// Maps the single category to its history-amount ID. The category must match the one
        /// registered in the constructor.
        /// </summary>
        static readonly IDictionary<string, DataID> historyAmountIDsByCategory =
            new Dictionary<string, DataID>()
            {
                { ChatCategory, ChatHistoryAmountID },
            };

        public VassalChatSubscriber(GameConstantTable gameConstantTable, IUnityTaskScheduler taskScheduler, ILogManager logManager)
            : base(gameConstantTable, taskScheduler, logManager)
        {
            // Ties the "chat" category to ChatEvent, so events on this feed are handled as chat
            // events.
            RegisterEventType<ChatEvent>(ChatCategory);
        }

        protected override string[] Categories { get { return categories; } }

        protected override IDictionary<string, DataID> HistoryAmountIDsByCategory
        {
            get { return historyAmountIDsByCategory; }
        }

        protected override IPromise SubscribeDeferred(Guid commandID)
        {
            // Copies Categories into a new list for the service call, so the shared static array
            // is not handed out.
            List<string> categories = new List<string>(Categories);
            return ServiceProvider.Current.GetRequiredService<AllegianceServiceClient.AllegianceService>()
                .VassalSubscribeDeferred(commandID, categories)
                .Catch(ex =>
                {
                    // Logged here, then rethrown so the caller's promise chain still sees the
                    // failure.
                    log.Error("Failed To Subscribe to Vassal Chat: {0}", ex);
                    throw ex;
                });
        }

        protected override IPromise UnsubscribeDeferred(Guid commandID)
        {
            throw new NotImplementedException();
        }
    }
}
