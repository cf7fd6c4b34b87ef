/*
 * Client for the research service, where every call waits for a session token and addresses the
 * player by the token's ID. Every call resolves to an InventoryResponse. GetDeferred reads state.
 * ResearchDeferred posts a tech definition with a rank, FinishDeferred posts a gold amount for a
 * tech, and SpeedupDeferred posts an item definition and quantity for a tech. Each POST body
 * carries a transaction GUID made when its request object is built inside the continuation, so
 * every call sends a new one.
 */
using System;
using Newtonsoft.Json;
using Turbine;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using GameShared;
using ServiceClients;

namespace ResearchServiceClient
{
	public class ResearchService
	{
		public const string ServiceId = "research";
		
		protected ILogger Log {get; private set;}
		protected IAccountService AccountService {get; private set;}
		protected IRestClient RestClient {get; private set;}
		
		public ResearchService (ILogManager logManager, IAccountService accountService, IRestClient restClient)
		{
			Log = logManager.GetLogger<ResearchService> ();
			AccountService = accountService;
			RestClient = restClient;		
		}
		
		
		protected IPromise<ISessionToken> GetSessionTokenDeferred ()
		{
			return AccountService.GetSessionTokenDeferred ();
		}

		public IPromise<InventoryResponse> GetDeferred ()
		{
			return
								GetSessionTokenDeferred ()
										.ThenWaitFor (
											delegate (ISessionToken sessionToken) {
												Guard.Argument.IsNotNull (sessionToken, "sessionToken");				
												return RestClient.GetDeferred<InventoryResponse> (ServiceId, string.Format ("v1/player/{0}", sessionToken.PlayerId), null, sessionToken.RawToken);
											})
										.CatchCommonErrorsDefault();
		}
		
		/// <summary>
		/// The defaults send gold_amount 0 and is_instant false. The tech definition goes in the
		/// body, not the path.
		/// </summary>
		public IPromise<InventoryResponse> ResearchDeferred (long techDef, int rank, long expectedGoldCost = 0, bool isInstant = false)
		{
			return
								GetSessionTokenDeferred ()
										.ThenWaitFor (
											delegate (ISessionToken sessionToken) {
												Guard.Argument.IsNotNull (sessionToken, "sessionToken");				
												var requestData = new ResearchRequest (techDef, rank, expectedGoldCost, isInstant);
												return RestClient.PostDeferred<InventoryResponse> (ServiceId, string.Format ("/v1/player/{0}/tech", sessionToken.PlayerId), requestData, null, sessionToken.RawToken);
											})
										.CatchCommonErrorsDefault();
		
		}

		public IPromise<InventoryResponse> FinishDeferred (long techDef, long expectedGoldCost)
		{
			return
								GetSessionTokenDeferred ()
										.ThenWaitFor (
											delegate (ISessionToken sessionToken) {
												Guard.Argument.IsNotNull (sessionToken, "sessionToken");				
												var requestData = new FinishRequest (expectedGoldCost);
												// Here the tech definition is a path segment, so
												// tech 7 gives /v1/player/{playerId}/tech/7/finish.
												// The body holds only the gold amount and the
												// transaction ID.
												return RestClient.PostDeferred<InventoryResponse> (ServiceId, string.Format ("/v1/player/{0}/tech/{1}/finish", sessionToken.PlayerId, techDef), requestData, null, sessionToken.RawToken);
											})
										.CatchCommonErrorsDefault();
		}

		public IPromise<InventoryResponse> SpeedupDeferred (long techDef, long speedupDef, int quantity)
		{
			return
								GetSessionTokenDeferred ()
										.ThenWaitFor (
											delegate (ISessionToken sessionToken) {
												Guard.Argument.IsNotNull (sessionToken, "sessionToken");				
												var requestData = new SpeedupRequest (speedupDef, quantity);
												// The speedup item and quantity go in the body,
												// while the tech being sped up is named in the path.
												return RestClient.PostDeferred<InventoryResponse> (ServiceId, string.Format ("/v1/player/{0}/tech/{1}/speedup", sessionToken.PlayerId, techDef), requestData, null, sessionToken.RawToken);
											})
										.CatchCommonErrorsDefault();
		}
	}
	
	[JsonObject(MemberSerialization.OptIn)]
	public class FinishRequest
	{
		[JsonProperty("gold_amount")]
		public long ExpectedGoldCost {
			get;
			private set;
		}
		
		[JsonProperty("transaction_id")]
		public Guid TransactionID { get; private set; }
		
		public FinishRequest(long expectedGoldCost)
		{
			ExpectedGoldCost = expectedGoldCost;
			// A new GUID is made per instance, so reusing one FinishRequest object would send the
			// same ID again.
			TransactionID = Guid.NewGuid();
		}
	}
	
	[JsonObject(MemberSerialization.OptIn)]
	public class ResearchRequest
	{
		[JsonProperty("tech_def")]
		public long TechDef {
			get;
			private set;
		}
		
		[JsonProperty("rank")]
		public int Rank {
			get;
			private set;
		}
		
		[JsonProperty("gold_amount")]
		public long ExpectedGoldCost {
			get;
			private set;
		}
		
		[JsonProperty("is_instant")]
		public bool IsInstant {
			get;
			private set;
		}
		
		[JsonProperty("transaction_id")]
		public Guid TransactionID { get; private set; }
		
		public ResearchRequest (long techDef, int rank, long expectedGoldCost, bool isInstant)
		{
			TechDef = techDef;
			Rank = rank;
			ExpectedGoldCost = expectedGoldCost;
			IsInstant = isInstant;
			// Each ResearchRequest instance carries its own transaction ID, set once here.
			TransactionID = Guid.NewGuid();
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class SpeedupRequest
	{	
		/// <summary>
		/// Serialized as item_def. This is the speedup item's definition, separate from the tech
		/// definition carried in the path.
		/// </summary>
		[JsonProperty("item_def")]
		public long SpeedupDef {
			get;
			private set;
		}
		
		[JsonProperty("quantity")]
		public int Quantity {
			get;
			private set;
		}
		
		[JsonProperty("transaction_id")]
		public Guid TransactionID { get; private set; }
		
		public SpeedupRequest (long speedupDef, int quantity)
		{
			SpeedupDef = speedupDef;
			Quantity = quantity;
			TransactionID = Guid.NewGuid();
		}
	}
}
