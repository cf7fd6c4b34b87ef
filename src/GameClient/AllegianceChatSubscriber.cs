/*
 * Subscribes the client to the full-allegiance chat feed. It registers ChatEvent under the single
 * "chat" category and gives that category and its history-amount constant ID to the base
 * Subscriber through overrides. Subscribe and unsubscribe calls go through the chat service
 * resolved from the service provider. Failures are logged and then rethrown, so callers still see
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeedServiceClient;
using GameShared;
using ServiceClients;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
		
namespace GameClient
{
    public class AllegianceChatSubscriber: Subscriber
    {
        /// <summary>
        /// Category name used here for event registration, and by ChatFeed when it adds listeners
        /// and requests history for this subscriber.
        /// </summary>
        public static readonly string ChatCategory = "chat";
        public static readonly DataID ChatHistoryAmountID = DataID.GetOrCreate("Feed_AllegianceChatHistoryAmount");

        private static readonly string[] categories = new string[] { ChatCategory };
        /// <summary>
        /// Pairs the one category with ChatHistoryAmountID. The categories array and this map hold
        /// the same single key, so adding a category means updating both.
        /// </summary>
        private static readonly IDictionary<string, DataID> historyAmountIDsByCategory = new Dictionary<string, DataID>()
        {
            {ChatCategory, ChatHistoryAmountID}
        };

        public AllegianceChatSubscriber(GameConstantTable gameConstantTable, IUnityTaskScheduler taskScheduler, ILogManager logManager)
            : base(gameConstantTable, taskScheduler, logManager)
        {
            this.RegisterEventType<ChatEvent>(ChatCategory);
        }

        protected override string[] Categories { get { return categories; } }

        protected override IDictionary<string, DataID> HistoryAmountIDsByCategory { get { return historyAmountIDsByCategory; } }

        protected override IPromise SubscribeDeferred(Guid commandID)
        {
            // The service is looked up on every call rather than cached, so it must already be
            // registered when subscription happens.
            ChatServiceClient.ChatService service = ServiceProvider.Current.GetRequiredService<ChatServiceClient.ChatService>();
            return service.AllegianceChatSubscribeDeferred(commandID)
            .Catch(ex =>
            {
                log.Error("Failed To Subscribe to Allegiance Chat: {0}", ex);
                throw ex;
            });
        }
        protected override IPromise UnsubscribeDeferred(Guid commandID)
        {
            ChatServiceClient.ChatService service = ServiceProvider.Current.GetRequiredService<ChatServiceClient.ChatService>();
            return service.AllegianceChatUnsubscribeDeferred(commandID)
            .Catch(ex =>
            {
                log.Error("Failed To Unsubscribe from Allegiance Chat: {0}", ex);
                throw ex;
            });
        }
    }
}
