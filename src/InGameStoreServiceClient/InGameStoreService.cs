/*
 * Buys a catalog item for the signed-in player through the in-game store REST service.
 * RequestPurchaseDeferred first waits for the account session token. It then builds a purchase
 * request from the item, quantity, expected cost and auto-consume flag, and POSTs it to a path
 * keyed by the token's player id with the raw token as auth. It resolves with the returned
 * inventory.
 */
using System.Collections.Generic;
using ServiceClients;
using MarchServiceClient;
using Newtonsoft.Json;
using Turbine;
using static Turbine.Guard;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using Turbine.Threading.Deferrable;
using GameShared;

namespace InGameStoreServiceClient
{
    public class InGameStoreService
    {
        protected ILogger Log { get; private set; }
        protected IAccountService AccountService { get; private set; }
        protected IRestClient RestClient { get; private set; }

        /// <summary>
        /// Service id passed as the first argument to the RestClient call, telling it which service
        /// to send the request to.
        /// </summary>
        public const string ServiceId = "ingamestore";

        public InGameStoreService( ILogManager logManager, IRestClient restClient, IAccountService accountService)
        {
            Log = logManager.GetLogger<InGameStoreService>();
            RestClient = restClient;
            AccountService = accountService;
        }

        public IPromise<InventoryResponse> RequestPurchaseDeferred(GameShared.DataID catalogItem, int quantity, Dictionary<GameShared.DataID, long> expectedCost, bool autoConsume)
        {
            return
                this.AccountService.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                // The token's PlayerId and RawToken are read just below, so the check has to come
                // first.
                Argument.IsNotNull(sessionToken, "sessionToken");

                PurchaseRequest request = new PurchaseRequest(catalogItem, quantity, expectedCost, autoConsume);

                return this.RestClient.PostDeferred<InventoryResponse>(ServiceId,
                    PurchaseRequest.GetPath(sessionToken.PlayerId),
                    request,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }
    }
}
