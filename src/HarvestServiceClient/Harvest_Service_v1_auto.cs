/*
 * Wraps the harvest REST service. Each public call first waits for the player's session token from
 * the account service, then sends one request whose URL holds the token's player id and which is
 * authenticated with the raw token. Harvesting sends a PATCH with no body. Boosting builds a
 * BoostRequest, fills in the player id and POSTs it to the path that request computes. Listing
 * boosts sends a GET for the player resource. The JSON classes below define the request body and
 * the shapes the responses are read into.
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
using HarvestServiceClient;
using Newtonsoft.Json;
using ServiceClients;

namespace HarvestServiceClient
{
	public class HarvestService
	{

		public const string ServiceId = "harvest";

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

		public HarvestService(ILogManager logManager, IAccountService accountService, IRestClient restClient)
		{
			Log = logManager.GetLogger<HarvestService>();
			
			AccountService = accountService;
			RestClient = restClient;
		}
				
		protected IPromise<ISessionToken> GetSessionTokenDeferred()
		{
			return AccountService.GetSessionTokenDeferred();
		}

		public IPromise<InventoryResponse> HarvestDeferred(long buildingID)
		{
			
			Log.Trace("Harvesting on building {0}", buildingID);
			return
				GetSessionTokenDeferred().
				ThenWaitFor(sessionToken =>
					{
						// CatchCommonErrorsDefault is attached here to the PATCH promise inside
						// the callback, so it wraps this request's own errors rather than the
						// whole chain as in the other methods.
						return RestClient.PatchDeferred<InventoryResponse>(
							ServiceId, string.Format("v1/player/{0}/building/{1}", sessionToken.PlayerId, buildingID), null, null, sessionToken.RawToken)
					.CatchCommonErrorsDefault();
				});
		}

		protected IPromise<AddBoostResponse> AddBoostDeferred(BoostRequest request)
		{
			return GetSessionTokenDeferred()
			.ThenWaitFor(
				sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// PlayerID must be set before request.Path is read below, because Path is
					// built from it. A request built by the public callers holds the default Guid
					// until this point.
					request.PlayerID = sessionToken.PlayerId;
					return RestClient.PostDeferred<AddBoostResponse>(
						ServiceId, request.Path, request, null, sessionToken.RawToken);
				}
			).CatchCommonErrorsDefault();
		}

		public IPromise<AddBoostResponse> AddBoostForItemDeferred(long buildingID, long itemID)
		{
			// With opt-in serialization and DefaultValueHandling.Ignore, the unset CatalogDef
			// stays 0 and is left out. For building 5 and item 42, the body holds only
			// transaction_id and item_def 42.
			return AddBoostDeferred(new BoostRequest { BuildingID = buildingID, ItemDef = itemID });
		}

		public IPromise<AddBoostResponse> AddBoostForCatalogDeferred(long buildingID, long catalogID)
		{
			return AddBoostDeferred(new BoostRequest { BuildingID = buildingID, CatalogDef = catalogID });
		}

		public IPromise<GetBoostsResponse> GetBoostsDeferred()
		{
			return GetSessionTokenDeferred()
			.ThenWaitFor(
				sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					return RestClient.GetDeferred<GetBoostsResponse>(
						ServiceId, string.Format("v1/player/{0}", sessionToken.PlayerId), null, sessionToken.RawToken);
				}
			).CatchCommonErrorsDefault();
		}
	}

	/// <summary>
	/// Only members marked JsonProperty go into the body. PlayerID and BuildingID travel in the URL
	/// through Path, so building 7 yields a path ending in building/7/boost.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class BoostRequest
	{
		public Guid PlayerID { get; set; }
		public long BuildingID { get; set; }

		public string Path
		{
			get
			{
				return string.Format("v1/player/{0}/building/{1}/boost", PlayerID, BuildingID);
			}
		}

		[JsonProperty("transaction_id")]
		public Guid TransactionID { get; protected set; }

		[JsonProperty("item_def", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public long ItemDef { get; set; }
		[JsonProperty("catalog_def", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public long CatalogDef { get; set; }

		public BoostRequest()
		{
			// Each new request object gets its own transaction id. Resending the same object
			// repeats that id, while a fresh call gets a new one.
			TransactionID = System.Guid.NewGuid();
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class AddBoostResponse
	{
		[JsonProperty("inventory_response")]
		public InventoryResponse InventoryResult { get; set; }
		[JsonProperty("harvest_boosts_response")]
		public List<BoostEntry> BoostsResponse { get; set; }

		public AddBoostResponse() { }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class BoostEntry
	{
		[JsonProperty("building_id")]
		public long BuildingID { get; set; }
		[JsonProperty("boost_end_time")]
		public DateTime EndTime { get; set; }

		public BoostEntry() { }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class GetBoostsResponse
	{
		[JsonProperty("harvest_boosts_response")]
		public List<BoostEntry> BoostsResponse { get; set; }

		public GetBoostsResponse() { }
	}
}
