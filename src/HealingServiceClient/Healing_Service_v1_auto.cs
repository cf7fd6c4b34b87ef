/*
 * Wraps the healing REST service. Every public method waits for the account service's session
 * token, builds the URL from the token's player id, sends one request authenticated with the raw
 * token, and passes failures through CatchCommonErrorsDefault. Queued healing is created with
 * POST, sped up or finished with PATCH, read with GET and cancelled with DELETE, while instant
 * healing POSTs to the army resource. Each request class makes a fresh transaction id in its
 * constructor. Under opt-in serialization, each class keeps the player id out of the body and uses
 * it only to form the path.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Mgp;
using Turbine.Net;
using Turbine.Net.WebSockets;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Json;
using GameShared;
using HealingServiceClient;
using Newtonsoft.Json;
using ServiceClients;

namespace HealingServiceClient
{
	public class HealingService
	{
		public string healingTransactionId;

		public const string ServiceId = "healing";

		protected ILogger Log
		{
			get;
			private set;
		}

		protected IAccountService AccountService
		{
			get;
			private set;
		}

		protected IRestClient RestClient
		{
			get;
			private set;
		}

		public HealingService(ILogManager logManager, IAccountService accountService, IRestClient restClient)
		{
			Log = logManager.GetLogger<HealingService>();
			
			AccountService = accountService;
			RestClient = restClient;
		}
		
		protected IPromise<ISessionToken> GetSessionTokenDeferred()
		{
			return AccountService.GetSessionTokenDeferred();
		}

		public IPromise<HealingResponse> HealDeferred(Dictionary<DataID, int> troops)
		{
			return GetSessionTokenDeferred()
			.ThenWaitFor(
				sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// The request copies the troops into its own long-keyed dictionary, so later
					// changes to the caller's dictionary do not reach the request.
					var request = new HealRequest(sessionToken.PlayerId, troops);
					return RestClient.PostDeferred<HealingResponse>(
						ServiceId, request.Path, request, null, sessionToken.RawToken);
				}
			).CatchCommonErrorsDefault();
		}

		public IPromise<HealingResponse> GetInfoDeferred()
		{
			return GetSessionTokenDeferred()
			.ThenWaitFor(
				sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// Reads the player's healing state with no body and no query parameters.
					return RestClient.GetDeferred<HealingResponse>(
						ServiceId, string.Format("v1/player/{0}", sessionToken.PlayerId), null, sessionToken.RawToken);
				}
			).CatchCommonErrorsDefault();
		}

		public IPromise<HealingResponse> SpeedupDeferred(DataID speedupItemDID, int speedupItemAmount)
		{
			return GetSessionTokenDeferred()
			.ThenWaitFor(
				sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// The DataID is reduced to its numeric ID inside SpeedupRequest before
					// serialization.
					var request = new SpeedupRequest(sessionToken.PlayerId, speedupItemDID, speedupItemAmount);
					return RestClient.PatchDeferred<HealingResponse>(
						ServiceId, request.GetPath(), request, null, sessionToken.RawToken);
				}
			).CatchCommonErrorsDefault();
		}

		public IPromise<InventoryResponse> CancelDeferred()
		{
			return GetSessionTokenDeferred()
			.ThenWaitFor(
				sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// DELETE is sent without a body, so the transaction id that the other calls
					// put in their JSON goes into the query string instead. A new one is made on
					// every call.
					var init = new QueryParameterCollection();
					init.Add("transaction_id", Guid.NewGuid().ToString());
					return RestClient.DeleteDeferred<InventoryResponse>(
						ServiceId, string.Format("v1/player/{0}/healingSet", sessionToken.PlayerId), 
						null, init, sessionToken.RawToken);
				}
			).CatchCommonErrorsDefault();
		}

		public IPromise<InventoryResponse> FinishDeferred(int accelerationTime)
		{
			return GetSessionTokenDeferred()
			.ThenWaitFor(
				sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// accelerationTime goes into the body as acceleration_seconds, and the path
					// carries only the player id.
					var request = new FinishRequest(sessionToken.PlayerId, accelerationTime);
					return RestClient.PatchDeferred<InventoryResponse>(
						ServiceId, request.GetPath(), request, null, sessionToken.RawToken);
				}
			).CatchCommonErrorsDefault();
		}

		/// <summary>
		/// Unlike HealDeferred, the result here is read as an InventoryResponse rather than a
		/// HealingResponse.
		/// </summary>
		public IPromise<InventoryResponse> InstantHealingDeferred(Dictionary<DataID, int> troops)
		{
			return GetSessionTokenDeferred()
			.ThenWaitFor(
				sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					var request = new InstantHealRequest(sessionToken.PlayerId, troops);
					return RestClient.PostDeferred<InventoryResponse>(
						ServiceId, request.Path, request, null, sessionToken.RawToken);
				}
			).CatchCommonErrorsDefault();
		}
	}
		
	/// <summary>
	/// PlayerID is private and has no JsonProperty, so it is never serialized and only shapes the
	/// path that GetPath returns.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class FinishRequest
	{
		private Guid PlayerID
		{
			get;
			set;
		}

		[JsonProperty("acceleration_seconds")]
		public int AccelerationTime
		{
			get;
			protected set;
		}

		[JsonProperty("transaction_id")]
		public Guid TransactionID
		{
			get;
			protected set;
		}

		public FinishRequest(Guid playerId, int accelerationTime)
		{
			PlayerID = playerId;
			AccelerationTime = accelerationTime;
			TransactionID = Guid.NewGuid();
		}
		public string GetPath()
		{
			return string.Format("v1/player/{0}/finishTarget", PlayerID);
		}
	}
		
	[JsonObject(MemberSerialization.OptIn)]
	public class HealRequest
	{
		[JsonProperty("troops")]
		public Dictionary<long, int> Troops
		{
			get;
			protected set;
		} = new Dictionary<long, int>();

		public Guid PlayerID
		{
			get;
			protected set;
		}

		[JsonProperty("transaction_id")]
		public Guid TransactionID
		{
			get;
			protected set;
		}

		public HealRequest(Guid playerID, Dictionary<DataID, int> troops)
		{
			PlayerID = playerID;
			TransactionID = Guid.NewGuid();
			// A null troops argument throws when it is enumerated. Keys are reduced to their ID,
			// and if two keys share an ID, Dictionary.Add throws instead of overwriting.
			foreach (var t in troops) {
				Troops.Add(t.Key.ID, t.Value);
			}
		}
		public string Path
		{
			get 
			{
				return string.Format("v1/player/{0}/healingSet", PlayerID);
			}
		}
	}
		
	/// <summary>
	/// Sends the same body as HealRequest, troops plus transaction_id, but its Path targets the
	/// army resource instead of healingSet.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class InstantHealRequest
	{
		[JsonProperty("troops")]
		public Dictionary<long, int> Troops
		{
			get;
			protected set;
		} = new Dictionary<long, int>();

		public Guid PlayerID
		{
			get;
			protected set;
		}

		[JsonProperty("transaction_id")]
		public Guid TransactionID
		{
			get;
			protected set;
		}

		public InstantHealRequest(Guid playerID, Dictionary<DataID, int> troops)
		{
			PlayerID = playerID;
			TransactionID = Guid.NewGuid();
			foreach (var t in troops) {
				Troops.Add(t.Key.ID, t.Value);
			}
		}
		public string Path
		{
			get 
			{
				return string.Format("v1/player/{0}/army", PlayerID);
			}
		}
	}
		
	/// <summary>
	/// Sends item_def as the DataID's numeric ID, together with item_amount and transaction_id. The
	/// private PlayerID only builds the speedupTarget path.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SpeedupRequest
	{
		private Guid PlayerID
		{
			get;
			set;
		}

		[JsonProperty("transaction_id")]
		public Guid TransactionID
		{
			get;
			protected set;
		}

		[JsonProperty("item_def")]
		public long ItemDefinition
		{
			get;
			protected set;
		}

		[JsonProperty("item_amount")]
		public int ItemAmount
		{
			get;
			protected set;
		}

		public SpeedupRequest(Guid playerID, DataID itemDef, int itemAmount)
		{
			PlayerID = playerID;
			ItemDefinition = itemDef.ID;
			ItemAmount = itemAmount;
			TransactionID = Guid.NewGuid();
		}
		public string GetPath()
		{
			return string.Format("v1/player/{0}/speedupTarget", PlayerID);
		}
	}
}
