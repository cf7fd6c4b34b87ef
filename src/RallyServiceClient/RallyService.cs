/*
 * Subscribes and unsubscribes the player to the rally feed, in persistent and non-persistent
 * forms. The four public methods share one shape. Each waits for a session token, checks the rally
 * ripcord through the current service provider, and builds a feed subscription request that names
 * only the rally topic. It then sends PUT to subscribe or DELETE to unsubscribe, at a path chosen
 * by persistence. Results are reduced to untyped promises, so callers learn only whether the call
 * completed or failed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine;
using static Turbine.Guard;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.WebUtils;
using ServiceClients;
using GameShared;
using GameShared.Map;
using FeedServiceClient;
using ServiceProvider = Turbine.ServiceProvider;

namespace RallyServiceClient
{
	public class RallyService
	{
		public const string ServiceId = "rally";
		/// <summary>
		/// Used both as the REST service key and as the single topic in every subscription request.
		/// ServiceId holds the same text, but these calls do not use it.
		/// </summary>
		const string ServiceName = "rally";
		/// <summary>
		/// The ripcord key checked on every rally request.
		/// </summary>
		const string ripcordRally = "ripcord_Rally";
		
		protected ILogger Log {get; private set;}
		
		IAccountService AccountService {get; set;}
		IUnityTaskScheduler TaskScheduler {get; set;}
		IRestClient RestClient {get; set;}
		
		public RallyService (ILogManager logManager, IAccountService accountService, IUnityTaskScheduler scheduler, IRestClient restClient, InventoryCache inventoryCache)
		{
			Log = logManager.GetLogger<RallyService> ();
			
			// A null account service, scheduler or REST client is rejected here at construction,
			// not on first use.
			Argument.IsNotNull(accountService, "accountService", "IAccountService");
			Argument.IsNotNull(scheduler, "scheduler", "IUnityTaskScheduler");
			Argument.IsNotNull(restClient, "restClient", "IRestClient");
			
			AccountService = accountService;
			TaskScheduler = scheduler;
			RestClient = restClient;
		}
		
		///<summary> 
		/// Subscribes for the persistent rally feed
		///</summary>
		public IPromise RallyPersistentSubscribeDeferred (Guid commandID)
		{
			return
				AccountService.GetSessionTokenDeferred ()
					.ThenWaitFor (
						delegate(ISessionToken sessionToken) {
							Argument.IsNotNull (sessionToken, "sessionToken");
							// Looked up on each call rather than cached, and run before the
							// request is built or sent.
							ServiceProvider.Current.GetRequiredService<RipcordModel>().EnforceRipcord(ripcordRally);
							var requestData = new FeedSubscriptionRequest(commandID, new List<string>{ ServiceName }, null);
							// PUT to v1/player/{playerId}/subscription/persistent. The body
							// carries the command ID and the one-entry topic list.
							return RestClient.PutDeferred (ServiceName, string.Format ("v1/player/{0}/subscription/persistent", sessionToken.PlayerId), requestData, null, sessionToken.RawToken);
						}
					)
					.CatchCommonErrorsDefault()
					.ToTypeless();
		}
		
		///<summary> 
		/// Unsubscribes for the persistent rally feed
		///</summary>
		public IPromise RallyPersistentUnsubscribeDeferred (Guid commandID)
		{
			return
				AccountService.GetSessionTokenDeferred ()
					.ThenWaitFor (
						delegate(ISessionToken sessionToken) {
							Argument.IsNotNull (sessionToken, "sessionToken");
							ServiceProvider.Current.GetRequiredService<RipcordModel>().EnforceRipcord(ripcordRally);
							var requestData = new FeedSubscriptionRequest (commandID, new List<string>{ ServiceName }, null);
							// Same path and body as the persistent subscribe; only the verb
							// differs, DELETE instead of PUT.
							return RestClient.DeleteDeferred (ServiceName, string.Format ("v1/player/{0}/subscription/persistent", sessionToken.PlayerId), requestData, null, sessionToken.RawToken);
						}
					)
					.CatchCommonErrorsDefault()
					.ToTypeless();
		}
		
		///<summary> 
		/// Subscribes for the non persistent rally feed
		///</summary>
		public IPromise RallyNonPersistentSubscribeDeferred (Guid commandID)
		{
			return
				AccountService.GetSessionTokenDeferred ()
					.ThenWaitFor (
						delegate(ISessionToken sessionToken) {
							Argument.IsNotNull (sessionToken, "sessionToken");
							ServiceProvider.Current.GetRequiredService<RipcordModel>().EnforceRipcord(ripcordRally);
							var requestData = new FeedSubscriptionRequest (commandID, new List<string>{ ServiceName }, null);
							// Differs from the persistent subscribe only in the nonpersistent path
							// segment.
							return RestClient.PutDeferred (ServiceName, string.Format ("v1/player/{0}/subscription/nonpersistent", sessionToken.PlayerId), requestData, null, sessionToken.RawToken);
						}
					)
					.CatchCommonErrorsDefault()
					.ToTypeless();
		}
		
		///<summary> 
		/// Unsubscribes for the non persistent rally feed
		///</summary>
		public IPromise RallyNonPersistentUnsubscribeDeferred (Guid commandID)
		{
			return
				AccountService.GetSessionTokenDeferred ()
					.ThenWaitFor (
						delegate(ISessionToken sessionToken) {
							Argument.IsNotNull (sessionToken, "sessionToken");
							ServiceProvider.Current.GetRequiredService<RipcordModel>().EnforceRipcord(ripcordRally);
							var requestData = new FeedSubscriptionRequest (commandID, new List<string>{ ServiceName }, null);
							// DELETE counterpart of the non-persistent subscribe, sent with an
							// identical body.
							return RestClient.DeleteDeferred (ServiceName, string.Format ("v1/player/{0}/subscription/nonpersistent", sessionToken.PlayerId), requestData, null, sessionToken.RawToken);
						}
					)
					.CatchCommonErrorsDefault()
					.ToTypeless();
		}
	}
}
