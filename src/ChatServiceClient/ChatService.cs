/*
 * Wraps the chat service's REST endpoints for kingdom, liege and allegiance chat. Each method
 * first gets a session token from the account service. It then sends a PUT, DELETE or POST to the
 * "chat" service, with the token's raw value as auth. The result passes through
 * CatchCommonErrorsDefault, so failures reach callers as GameException<CommonError>. Subscribe and
 * unsubscribe calls address the player by the token's PlayerId, and message posts send a
 * ChatMessageObject body. The allegiance methods return an already successful promise, with no
 * request at all, when their ripcord flag is off for the current environment.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using FeedServiceClient;
using ServiceClients;
using Newtonsoft.Json;
using Turbine.Json;
using GameShared;

namespace ChatServiceClient
{
    public class ChatService
    {
        /// <summary>
        /// Service name passed to every RestClient call in this class.
        /// </summary>
        public const string ServiceId = "chat";
        
        protected ILogger Log { get; private set; }
        protected IAccountService AccountService { get; private set; }
		protected IRestClient RestClient { get; private set; }

		/// <summary>
		/// Single-entry category list put into allegiance subscription bodies; the same list
		/// instance is shared by the subscribe and unsubscribe requests.
		/// </summary>
		private readonly List<string> categories = new List<string>() { "chat" };


        public ChatService(ILogManager logManager, IAccountService accountService, IRestClient restClient)
        {
            this.Log = logManager.GetLogger<ChatService>();
            this.AccountService = accountService;
			this.RestClient = restClient;
        }

		/// <summary>
		/// Subscribes the player to kingdom chat with a PUT to v1/player/{PlayerId}/kingdom,
		/// sending command_id in the query and no body. ToTypeless drops the response, so callers
		/// only see success or a mapped error.
		/// </summary>
		public IPromise KingdomChatSubscribeDeferred(Guid commandID)
		{
			return this.AccountService.GetSessionTokenDeferred().ThenWaitFor(sessionToken =>
			{
				// The guard runs inside the continuation, so a null token shows up as a failure of
				// the returned promise instead of an exception thrown by this method.
				Guard.Argument.IsNotNull(sessionToken, "sessionToken");
				QueryParameterCollection parameters = new QueryParameterCollection();
				parameters.Add ("command_id", commandID.ToString());

				return RestClient.PutDeferred(
					serviceName: ServiceId,
					endpointPath: string.Format("v1/player/{0}/kingdom", sessionToken.PlayerId),
					requestData: null,
					query: parameters,
					authToken: sessionToken.RawToken);
			}).CatchCommonErrorsDefault().ToTypeless();
 		}

		/// <summary>
		/// Same path and query as subscribe but sent as a DELETE; unlike subscribe, it keeps the
		/// IRestResponse in the returned promise.
		/// </summary>
		public IPromise<IRestResponse> KingdomChatUnsubscribeDeferred(Guid commandID)
		{
			return this.AccountService.GetSessionTokenDeferred().ThenWaitFor(sessionToken =>
					{
						Guard.Argument.IsNotNull(sessionToken, "sessionToken");
						QueryParameterCollection parameters = new QueryParameterCollection();
						parameters.Add ("command_id", commandID.ToString());
			
						return RestClient.DeleteDeferred(
							serviceName: ServiceId,
							endpointPath: string.Format("v1/player/{0}/kingdom", sessionToken.PlayerId),
							requestData: null,
						 query: parameters,
							authToken: sessionToken.RawToken);
					}).CatchCommonErrorsDefault();
 		}


		/// <summary>
		/// The path v1/kingdom carries no player id, so the auth token is the only part of the
		/// request that identifies the sender.
		/// </summary>
		public IPromise<IRestResponse> PostKingdomChatMessageDeferred(string chatMessage)
		{
			return AccountService.GetSessionTokenDeferred().ThenWaitFor(sessionToken =>
                {
					Guard.Argument.IsNotNull( sessionToken, "sessionToken" );
					ChatMessageObject chatMessageObj = new ChatMessageObject( chatMessage );
					return RestClient.PostDeferred(
						serviceName: ServiceId,
						endpointPath: "v1/kingdom",
						requestData: chatMessageObj,
						authToken: sessionToken.RawToken);
                }).CatchCommonErrorsDefault();
		}

		/// <summary>
		/// Posts the message to the path v1/liege/{targetID}, which holds the given target's Guid.
		/// </summary>
		public IPromise<IRestResponse> PostLiegeChatMessageDeferred(Guid targetID, string chatMessage)
		{
			return AccountService.GetSessionTokenDeferred().ThenWaitFor(sessionToken =>
			{
				Guard.Argument.IsNotNull( sessionToken, "sessionToken" );
				ChatMessageObject chatMessageObj = new ChatMessageObject( chatMessage );
				return RestClient.PostDeferred(
					serviceName: ServiceId,
					endpointPath: string.Format( "v1/liege/{0}", targetID ),
					requestData: chatMessageObj,
					authToken: sessionToken.RawToken);
			}).CatchCommonErrorsDefault();
		}


		/// <summary>
		/// Ripcord key that gates all three allegiance methods; it is checked on every call, so a
		/// change takes effect on the next call.
		/// </summary>
		private static readonly string ripcordFullAllegianceChat = "ripcord_FullAllegianceChat";

		/// <summary>
		/// Unlike kingdom subscribe, the command id travels in a FeedSubscriptionRequest body
		/// together with the category list, not in the query string.
		/// </summary>
		public IPromise AllegianceChatSubscribeDeferred(Guid commandID)
		{
			if (!RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(ripcordFullAllegianceChat))
			{
				return Promise.Success;
			}

			return AccountService.GetSessionTokenDeferred().ThenWaitFor(sessionToken =>
			{
				Guard.Argument.IsNotNull(sessionToken, "sessionToken");

				FeedSubscriptionRequest requestBody = new FeedSubscriptionRequest(commandID, categories, null);
				
				return RestClient.PutDeferred(
					serviceName: ServiceId,
					endpointPath: string.Format("v1/player/{0}/allegiance", sessionToken.PlayerId),
					requestData: requestBody,
					authToken: sessionToken.RawToken);
			}).CatchCommonErrorsDefault().ToTypeless();
		}

		public IPromise AllegianceChatUnsubscribeDeferred(Guid commandID)
		{
			if (!RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(ripcordFullAllegianceChat))
			{
				return Promise.Success;
			}

			return AccountService.GetSessionTokenDeferred().ThenWaitFor(sessionToken =>
			{
				Guard.Argument.IsNotNull(sessionToken, "sessionToken");

				FeedSubscriptionRequest requestBody = new FeedSubscriptionRequest(commandID, categories, null);

				// This DELETE carries a body built the same way as the one in subscribe.
				return RestClient.DeleteDeferred(
					serviceName: ServiceId,
					endpointPath: string.Format("v1/player/{0}/allegiance", sessionToken.PlayerId),
					requestData: requestBody,
					authToken: sessionToken.RawToken);
			}).CatchCommonErrorsDefault().ToTypeless();
		}

		/// <summary>
		/// Posts to the same allegiance path used by subscribe and unsubscribe; only the HTTP
		/// method tells the three apart.
		/// </summary>
		public IPromise PostAllegianceChatMessageDeferred(string chatMessage)
		{
			if (!RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(ripcordFullAllegianceChat))
			{
				return Promise.Success;
			}

			return AccountService.GetSessionTokenDeferred().ThenWaitFor(sessionToken =>
			{
				Guard.Argument.IsNotNull(sessionToken, "sessionToken");
				ChatMessageObject chatMessageObj = new ChatMessageObject(chatMessage);
				return RestClient.PostDeferred(
					serviceName: ServiceId,
					endpointPath: string.Format("v1/player/{0}/allegiance", sessionToken.PlayerId),
					requestData: chatMessageObj,
					authToken: sessionToken.RawToken);
			}).CatchCommonErrorsDefault().ToTypeless();
		}
    }
}
