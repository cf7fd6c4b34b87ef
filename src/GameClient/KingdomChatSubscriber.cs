/*
 * Sets up a feed Subscriber for kingdom chat. It has one "chat" category whose events are
 * registered as ChatEvent, and its history length is looked up through a kingdom-specific DataID.
 * Subscribing asks the chat service for a kingdom chat subscription under the command ID supplied
 * by the base class. A failure is logged and rethrown from the Catch handler.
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
using ChatServiceClient;

namespace GameClient
{
    public class KingdomChatSubscriber : Subscriber
    {
        public static readonly string ChatCategory = "chat";
        /// <summary>
        /// The key the base class can use to find how much chat history to request for this
        /// category.
        /// </summary>
        public static readonly DataID ChatHistoryAmountID = DataID.GetOrCreate("Feed_KingdomChatHistoryAmount");

        static readonly string[] categories = new string[] { ChatCategory };
        /// <summary>
        /// Maps the single "chat" category to its history-amount ID. The category must match the
        /// one registered in the constructor.
        /// </summary>
        static readonly IDictionary<string, DataID> historyAmountIDsByCategory =
            new Dictionary<string, DataID>()
            {
                { ChatCategory, ChatHistoryAmountID },
            };

        public KingdomChatSubscriber(GameConstantTable gameConstantTable, IUnityTaskScheduler taskScheduler, ILogManager logManager)
            : base(gameConstantTable, taskScheduler, logManager)
        {
            // Ties the "chat" category to the ChatEvent type, so chat events in this feed are
            // handled as ChatEvent.
            RegisterEventType<ChatEvent>(ChatCategory);
        }

        protected override string[] Categories { get { return categories; } }

        protected override IDictionary<string, DataID> HistoryAmountIDsByCategory
        {
            get { return historyAmountIDsByCategory; }
        }

        protected override IPromise SubscribeDeferred(Guid commandID)
        {
            return ServiceProvider.Current.GetRequiredService<ChatService>()
                .KingdomChatSubscribeDeferred(commandID)
                .Catch(ex =>
                {
                    // The rethrow keeps the failure in the promise chain after it is logged.
                    log.Error("Failed To Subscribe to Kingdom Chat: {0}", ex);
                    throw ex;
                });
        }

        protected override IPromise UnsubscribeDeferred(Guid commandID)
        {
            throw new NotImplementedException();
        }
    }
}
