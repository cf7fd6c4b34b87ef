/*
 * Client for the item service. Each public method waits for the account session token, builds one
 * request whose URL is keyed by the token's player id, and sends it with the raw token as auth. It
 * resolves with the deserialized response. Reads use GET with no body, while item actions use POST
 * or PATCH with a request object from ItemService.Classes. Teleport and recall share protected
 * helpers that fill in the player id once the token arrives, because each request's Path is built
 * from it. Every chain ends in CatchCommonErrorsDefault, and teleports add their own error mapping
 * after it.
 */
using ServiceClients;
using GameShared;
using Newtonsoft.Json;
using Turbine;
using static Turbine.Guard;
using Turbine.Json;
using Turbine.Logging;
using Turbine.WebUtils;
using Turbine.Threading.Deferrable;
using Turbine.Mgp.Accounts;


namespace ItemServiceClient
{
    public class ItemService
    {
        protected ILogger Log { get; private set; }
        protected IAccountService AccountService { get; private set; }
        protected IRestClient RestClient { get; private set; }

        public const string ServiceId = "item";

        /// <summary>
        /// The parameter order differs from InGameStoreService's constructor: here the account
        /// service comes before the REST client.
        /// </summary>
        public ItemService(ILogManager logManager, IAccountService accountService, IRestClient restClient) 
        { 
            Log = logManager.GetLogger<ItemService>();
            this.AccountService = accountService;
            this.RestClient = restClient;
        }


        /// <summary>
        /// Every call in this class starts from this promise and chains its request onto it with
        /// ThenWaitFor.
        /// </summary>
        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return this.AccountService.GetSessionTokenDeferred();
        }


        /// <summary>
        /// level defaults to 0, which the request leaves out of the JSON, so callers who pass no
        /// level send no item_level.
        /// </summary>
        public IPromise<InventoryResponse> ModifyItemDeferred(GameShared.DataID itemDID, long amount, int level = 0)
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                // Checked before PlayerId and RawToken are read inside the continuation.
                Argument.IsNotNull(sessionToken, "sessionToken");

                AdminModifyItemRequest itemRequest = new AdminModifyItemRequest(itemDID, amount, level);

                return this.RestClient.PostDeferred<InventoryResponse>(ServiceId,
                    AdminModifyItemRequest.GetPath(sessionToken.PlayerId),
                    itemRequest,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }

        /// <summary>
        /// itemID is placed in the URL, and amount is negated by UseItemRequest, so using 1 sends
        /// -1 via PATCH.
        /// </summary>
        public IPromise<InventoryResponse> UseItemDeferred(long itemID, long amount)
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                UseItemRequest itemRequest = new UseItemRequest(amount);

                return this.RestClient.PatchDeferred<InventoryResponse>(ServiceId,
                    UseItemRequest.GetPath(sessionToken.PlayerId, itemID),
                    itemRequest,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }

        /// <summary>
        /// boxID goes into the URL; the response carries both the inventory result and the
        /// fulfillment result.
        /// </summary>
        public IPromise<ItemRewardResponse> RewardItemDeferred(long boxID, long amount)
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                RewardItemRequest itemRequest = new RewardItemRequest(amount);

                return this.RestClient.PatchDeferred<ItemRewardResponse>(ServiceId,
                    RewardItemRequest.GetPath(sessionToken.PlayerId, boxID),
                    itemRequest,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }

        public IPromise<ItemStaminaResponse> StaminaItemDeferred(GameShared.DataID staminaItemDef, long amount)
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                // The token's player id is needed at construction because StaminaItemRequest
                // builds its Path from it.
                StaminaItemRequest itemRequest = new StaminaItemRequest(sessionToken.PlayerId, staminaItemDef, amount);

                return this.RestClient.PatchDeferred<ItemStaminaResponse>(ServiceId,
                    itemRequest.Path,
                    itemRequest,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }

        /// <summary>
        /// Same shape as the stamina call, but it uses POST and expects only an inventory response.
        /// </summary>
        public IPromise<InventoryResponse> BuffItemDeferred(GameShared.DataID buffItemDef, long amount)
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                BuffItemRequest itemRequest = new BuffItemRequest(sessionToken.PlayerId, buffItemDef, amount);

                return this.RestClient.PostDeferred<InventoryResponse>(ServiceId,
                    itemRequest.Path,
                    itemRequest,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }

        /// <summary>
        /// Posts a shield request (item def and a fresh transaction ID) to the player's shield
        /// endpoint, so one peace shield item is spent.
        /// </summary>
        public IPromise<InventoryResponse> PeaceShieldItemDeferred(GameShared.DataID shieldItemDef)
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                ShieldRequest shieldRequest = new ShieldRequest(shieldItemDef);

                // The path is formatted inline from the token's player id rather than taken from
                // the request object.
                return this.RestClient.PostDeferred<InventoryResponse>(ServiceId,
                    string.Format("v1/player/{0}/shield", sessionToken.PlayerId),
                    shieldRequest,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }

        public IPromise<InventoryResponse> GetCurrenciesDeferred()
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                // GET with no body; only this path differs from GetItemsDeferred.
                var path = string.Format("v1/player/{0}/currencies", sessionToken.PlayerId);
                
                return this.RestClient.GetDeferred<InventoryResponse>(ServiceId,
                    path,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }

        public IPromise<InventoryResponse> GetItemsDeferred()
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                var path = string.Format("v1/player/{0}/items", sessionToken.PlayerId);
                
                return this.RestClient.GetDeferred<InventoryResponse>(ServiceId,
                    path,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }

        #region Teleport Items

        /// <summary>
        /// Shared by the four teleport variants. Callers pass a request already holding the map id,
        /// the item or catalog def, and an optional location.
        /// </summary>
        protected IPromise<ItemTeleportResponse> TeleportDeferred(TeleportRequest teleportRequest)
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                // Must come before Path is read, because Path formats PlayerID, which is
                // Guid.Empty until this line.
                teleportRequest.PlayerID = sessionToken.PlayerId;

                return this.RestClient.PatchDeferred<ItemTeleportResponse>(ServiceId,
                    teleportRequest.Path,
                    teleportRequest,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault()
            .Catch((ex) =>
            {
                // Runs on any error still rejected after CatchCommonErrorsDefault and always
                // rethrows, so the promise stays rejected, now with a game exception.
                HttpProblemException httpEx = ex as HttpProblemException;

                if (httpEx != null)
                {
                    switch (httpEx.HttpProblem.ErrorCode)
                    {
                        // Only this server error code maps to a teleport-specific error; the HTTP
                        // exception is kept as the inner cause.
                        case "ERROR_CLIENT_INVALID_LOCATION":
                            throw new GameException<TeleportError>(TeleportError.InvalidLocation, httpEx);
                        default:
                            break;
                    }
                }

                // Every other error, HTTP or not, ends up here and is wrapped as
                // CommonError.Unhandled around the original exception.
                throw new GameException<CommonError>(CommonError.Unhandled, ex);
            });
        }

        public IPromise<ItemTeleportResponse> RandomTeleportDeferred(long mapID)
        {
            var request = new TeleportRequest(mapID);
            // The item variants set ItemDef and leave CatalogDef at 0, and the for-gold variants
            // do the reverse. Because both are ignored at 0, each body carries exactly one of
            // item_def or catalog_def.
            request.ItemDef = GameShared.ReservedDataID.RandomTeleportItem.ID;

            return TeleportDeferred(request);
        }

        public IPromise<ItemTeleportResponse> AdvancedTeleportDeferred(long mapID, TeleportPoint targetLocation)
        {
            var request = new TeleportRequest(mapID);
            request.ItemDef = GameShared.ReservedDataID.AdvancedTeleportItem.ID;
            // Advanced teleports send a target location; the random variants leave Location null,
            // so no location key is sent.
            request.Location = targetLocation;

            return TeleportDeferred(request);
        }

        public IPromise<ItemTeleportResponse> RandomTeleportForGoldDeferred(long mapID)
        {
            var request = new TeleportRequest(mapID);
            request.CatalogDef = GameShared.ReservedDataID.RandomTeleportCatalogEntry.ID;

            return TeleportDeferred(request);
        }

        public IPromise<ItemTeleportResponse> AdvancedTeleportForGoldDeferred(long mapID, TeleportPoint targetLocation)
        {
            var request = new TeleportRequest(mapID);
            request.CatalogDef = GameShared.ReservedDataID.AdvancedTeleportCatalogEntry.ID;
            request.Location = targetLocation;

            return TeleportDeferred(request);
        }

        #endregion

        #region Recall Items

        /// <summary>
        /// Protected overload that takes a prepared request; unlike TeleportDeferred it adds no
        /// error mapping of its own.
        /// </summary>
        protected IPromise<ItemRecallResponse> RecallDeferred(RecallRequest recallRequest)
        {
            return
                this.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                // Set here for the same reason as in TeleportDeferred: Path is built from
                // PlayerID.
                recallRequest.PlayerID = sessionToken.PlayerId;

                return this.RestClient.PostDeferred<ItemRecallResponse>(ServiceId,
                    recallRequest.Path,
                    recallRequest,
                    authToken: sessionToken.RawToken);
            })
            .CatchCommonErrorsDefault();
        }

        public IPromise<ItemRecallResponse> RecallDeferred(long marchID, bool rally, bool forGold)
        {
            var request = new RecallRequest(marchID);

            // A rally recall uses the rally recall item, and any other recall uses the plain
            // recall item; either id is sent as item_def.
            if (rally)
                request.ItemDef = GameShared.ReservedDataID.RallyRecallItem.ID;
            else
                request.ItemDef = GameShared.ReservedDataID.RecallItem.ID;

            // false is dropped at serialization, so only a gold recall sends use_gold.
            request.UseGold = forGold;

            return RecallDeferred(request);
        }

        #endregion
       
    }
}
