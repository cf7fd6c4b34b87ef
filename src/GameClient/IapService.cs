using System;
using System.Collections.Generic;
using System.Linq;
using GameShared;
using OfferServiceClient;
using ServiceClients.Offer;
using ServiceClients.Offer.Response;
using ServiceClients.Shared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using Turbine.WebUtils;
using UnityEngine;
using UnityEngine.Purchasing;
using Product = UnityEngine.Purchasing.Product;

namespace GameClient
{
    /// <summary>
    /// Handles store callbacks for in-app purchases: builds the product catalog from offer product
    /// IDs, starts purchases, sends receipts to the backend to claim, and confirms transactions
    /// with the store only after the claim resolves.
    /// </summary>
    [Service]
    public class IapService : NotificationObject, IStoreListener, IInitializeService
    {
        #region Constants

        /// <summary>
        /// PlayerPrefs flag that is set before a claim request and deleted only when no seen
        /// transactions remain, so a restart during a claim triggers a restore in OnInitialized.
        /// </summary>
        private const string PendingPurchaseKey = "PendingIapPurchase";

        #endregion

        #region Private Members

        /// <summary>
        /// Transactions handed to ProcessPurchase whose claim has not resolved, keyed by
        /// transaction ID. An entry here without a matching claimed ID means a claim is still in
        /// flight, and a repeat is answered with Pending.
        /// </summary>
        private readonly Dictionary<string, Product> seenTransactions = new Dictionary<string, Product>();
        /// <summary>
        /// Transaction IDs the backend reported as claimed. A repeat delivery of one of these is
        /// answered with Complete and not claimed again.
        /// </summary>
        private HashSet<string> claimedTransactionIds = new HashSet<string>();
        /// <summary>
        /// Earliest time an unknown purchase in a claim response may trigger another restore.
        /// RestorePurchases moves it forward by the cooldown.
        /// </summary>
        private DateTime nextRestoreTransactionsTime = DateTime.MinValue;

        private ConfigurationBuilder storeConfigBuilder;
        private IStoreController storeController;
        private IExtensionProvider storeExtensionProvider;

        /// <summary>
        /// A record of purchase attempts that have not yet resolved, keyed on product store ID, 
        /// paired with the identifier that will identify their results.
        /// </summary>
        /// <remarks>There is not currently any way to enforce that an IAP flow has successfully completed at this level</remarks>
        Dictionary<string, Guid> possiblePurchases = new Dictionary<string, Guid>();

        /// <summary>
        /// Cooldown for how frequently we restore transactions if we find an unknown purchase
        /// </summary>
        private TimeSpan restoreTransactionsCooldown = TimeSpan.FromMinutes(1.5);

        #endregion

        #region Public Properties

        public static IapService Current
        {
            get { return ServiceProvider.Current.GetRequiredService<IapService>(); }
        }

        protected OfferService OfferService { get; private set; }
        protected InventoryCache InventoryCache { get; private set; }
        protected IUnityTaskScheduler TaskScheduler { get; private set; }
        protected Turbine.Logging.ILogger Logger { get; private set; }
        protected IAccountService AccountService { get; private set; }

        public event EventHandler<DeviceIapFlowFinishedEventArgs> DeviceIapFlowFinished;
        public bool IsPurchasingOrClaiming
        {
            get => isPurchasingOrClaiming;
            private set => SetProperty(ref isPurchasingOrClaiming, value);
        }

        public OfferService.KnownStorePlatform StorePlatform { get; private set; }

        public Product[] AllKnownProducts { get => allKnownProducts; private set => SetProperty(ref allKnownProducts, value); }
        private Product[] allKnownProducts;

        public bool IsInitialized 
        { 
            get => isInitialized;
            private set => SetProperty(ref isInitialized, value);
        }
        bool isInitialized = false;
        public bool IsInitializing 
        { 
            get => isInitializing;
            private set => SetProperty(ref isInitializing, value);
        }
        bool isInitializing = false;
        bool isPurchasingOrClaiming;

        /// <summary>
        /// Products requested while the store is still initializing. They are fetched in
        /// OnInitialized and the field is then set back to null.
        /// </summary>
        HashSet<ProductDefinition> productsToAddWhenDoneInitializing;

        #endregion

        #region Constructors

        /// <summary>
        /// Works out the store platform once. On Android the store check runs on the task scheduler
        /// and this call blocks on it, so the constructor throws for any store other than Google
        /// Play.
        /// </summary>
        public IapService(OfferService offerService, InventoryCache inventoryCache, IUnityTaskScheduler taskScheduler, ILogManager logManager,
                          IAccountService accountService, IUnityEnvironment unityEnvironment)
        {
            OfferService = offerService;
            InventoryCache = inventoryCache;
            TaskScheduler = taskScheduler;
            AccountService = accountService;

            Logger = logManager.GetLogger(GetType());
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.OSXPlayer:
                    StorePlatform = OfferService.KnownStorePlatform.apple;
                    break;

                case RuntimePlatform.Android:
                    (Deferred.Start(TaskScheduler, () =>
                    {
                        if (StandardPurchasingModule.Instance().androidStore != AndroidStore.GooglePlay)
                        {
                            throw new UnityEngine.Purchasing.Security.StoreNotSupportedException($"We currently have no support for the {StandardPurchasingModule.Instance().androidStore} store on android.");
                        }
                    })).GetResult();
                    StorePlatform = OfferService.KnownStorePlatform.google;
                    break;

                default:
                    if (unityEnvironment.IsEditor)
                    {
                        StorePlatform = OfferService.KnownStorePlatform.testing;
                    }
                    else
                    {
                        StorePlatform = OfferService.KnownStorePlatform.Unknown;
                    }
                    break;
            }
            Logger.Trace("Determined current store platform is {0}", StorePlatform);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Product loading starts only when offers arrive. Until then the store is not initialized
        /// and purchases are refused.
        /// </summary>
        public void Initialize()
        {
            OfferService.OffersUpdated += OfferServiceOnOffersUpdated;
        }

        /// <summary>
        /// Store callback for successful initialization. Queued products are fetched before the
        /// catalog snapshot is taken, and a leftover pending flag triggers a restore.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Logger.Trace("OnInitialized: PASS");
            // Store references to the store controller and extensions,
            // and set a boolean so we know that we're initialized
            storeController = controller;
            storeExtensionProvider = extensions;
            IsInitialized = true;
            IsInitializing = false;

            if ( productsToAddWhenDoneInitializing != null)
            {
                if (productsToAddWhenDoneInitializing.Count > 0)
                {
                    storeController.FetchAdditionalProducts(productsToAddWhenDoneInitializing,
                        SuccessfullyUpdatedProductsHandler, FailedToUpdateProductsHandler);
                }

                productsToAddWhenDoneInitializing = null;
            }
            // Snapshot taken now, before the queued fetch finishes.
            // SuccessfullyUpdatedProductsHandler replaces it later.
            AllKnownProducts = storeController.products.all;

            OnIapServiceInitialized?.Invoke(this);

            if (PlayerPrefs.HasKey(PendingPurchaseKey))
            {
                // we were terminated before finishing processing of a purchase! Likely pending a
                // receipt claim for the purchase
                AnalyticEventUtils.RestoreTransactions("InitializedWithPendingPurchases");
                RestorePurchases();
            }
        }

        public event Action<IapService> OnIapServiceInitialized;

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Logger.Error("OnInitializeFailed InitializationFailureReason: {0}", error);
            // IsInitialized stays false, so a later offer update will try to initialize again with
            // the same builder.
            IsInitializing = false;
        }

        /// <summary>
        /// Store callback for each purchase or restored transaction. It returns Pending while a
        /// claim is outstanding, and the store confirms the transaction only through
        /// FinishedProcessingPurchase.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            DeviceIapFlowFinished?.Invoke(this, new DeviceIapFlowFinishedEventArgs(this, true, args.purchasedProduct, null));
            // Set before any early return. Every return path and the claim's Always handler reset
            // it.
            IsPurchasingOrClaiming = true;

            // The store-specific ID is preferred when present, matching the key used by
            // BuyProductID and the offer model.
            string productId = (args.purchasedProduct.definition.storeSpecificId ?? args.purchasedProduct.definition.id);

            MtxOfferModel offerModel = MtxOfferModel.Current;
            offerModel.ProductIdsToStoreData.TryGetValue(productId, out MtxOfferModel.StoreDisplayOfferData offerData);



            // A pairing ID exists only for purchases started through BuyProductID. It is removed
            // on first use so a later restore of the same product logs Guid.Empty.
            if (possiblePurchases.TryGetValue(productId, out Guid pairingGuid))
            {
                possiblePurchases.Remove(productId);
            }
            else
            {
                // there are a smattering of reasons why we might get here, none of them a big deal.
                // we're logging the purchase resolve here but without pairing ID as there wasn't
                // a pending buy attempt. Restored/promotional purchases, asynchronous results may
                // have been delayed to an subsequent app session, etc.
                pairingGuid = Guid.Empty;
            }
            AnalyticEventUtils.BuyTapResolved(offerData, args.purchasedProduct, pairingGuid);


            string transactionId = args.purchasedProduct.transactionID;
            bool productSeenTransaction = seenTransactions.ContainsKey(transactionId);
            bool productAlreadyClaimedTransaction = claimedTransactionIds.Contains(transactionId);
            // Claim still in flight for this transaction, so report Pending and do not send a
            // second claim.
            if (productSeenTransaction && !productAlreadyClaimedTransaction)
            {
                IsPurchasingOrClaiming = false;
                Logger.Error("Attempting to claim transaction {0} / product {1} after having already seen it but before we've heard anything back from claim about it!", args.purchasedProduct.transactionID, productId);
                return PurchaseProcessingResult.Pending;
            }

            if (productAlreadyClaimedTransaction)
            {
                IsPurchasingOrClaiming = false;
                return PurchaseProcessingResult.Complete;
            }

            // If we're unsure if we've seen this before, track a copy to be able resync against known completed products on return
            if (String.IsNullOrEmpty(transactionId))
            {
                // In theory we should never see a product w/o a transaction ID, but if this ever actually comes to pass, we probably just need to revert to tracking them based on the product ID+Timestamp or something
                Logger.Warn("Purchased product {0} and got no transaction ID", productId);
            }
            else
            {
                seenTransactions[args.purchasedProduct.transactionID] = args.purchasedProduct;
            }
            // Snapshot of everything pending at this moment. If the backend answers with no
            // purchase list, all of these are confirmed, not only the current one.
            Dictionary<string, Product> tempCopy = new Dictionary<string, Product>(seenTransactions);

            Logger.Info("Processing a successful purchase of {0} in app v.[{1}]", args.purchasedProduct.transactionID, AppInfo.Version.FullVersionString);
            // Without a receipt there is nothing to claim. The transaction is completed at once so
            // the store stops redelivering it.
            if (!args.purchasedProduct.hasReceipt || String.IsNullOrEmpty(args.purchasedProduct.receipt))
            {
                Logger.Warn("Processing a purchase with no receipt. Platform: [{0}], Product: [{1}]", Application.platform, productId);
                IsPurchasingOrClaiming = false;
                return PurchaseProcessingResult.Complete;
            }


            // Only Apple and Android fill the receipt. On other platforms an empty string is sent.
            string base64Receipt = String.Empty;
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.OSXPlayer:
                    Dictionary<string, string> receiptObject = JsonUtils.Deserialize<Dictionary<string, string>>(args.purchasedProduct.receipt);
                    // The Apple payload is already base64 and is passed through unchanged.
                    if (!receiptObject.TryGetValue("Payload", out base64Receipt))
                    {
                        IsPurchasingOrClaiming = false;
                        throw new Exception("Receipt data is missing a Payload field!");
                    }
                    break;
                case RuntimePlatform.Android:
                    if (StandardPurchasingModule.Instance().androidStore != AndroidStore.GooglePlay)
                    {
                        throw new UnityEngine.Purchasing.Security.StoreNotSupportedException($"We currently have no support for the {StandardPurchasingModule.Instance().androidStore} store on android.");
                    }
                    byte[] receiptBytes = System.Text.Encoding.ASCII.GetBytes(args.purchasedProduct.receipt);
                    // The Google receipt JSON is base64-encoded here, so the backend gets base64
                    // from both platforms.
                    base64Receipt = System.Convert.ToBase64String(receiptBytes);
                    break;
            }

            // Written before the claim is sent, so a crash after this point is recovered by a
            // restore on the next start.
            PlayerPrefs.SetInt(PendingPurchaseKey, 1);
            var promise = OfferService.ClaimPurchaseDeferred(StorePlatform, base64Receipt);
            // The offer is removed right away, before the claim returns. The Always handler then
            // refreshes the cached offers.
            offerModel.RemoveOffer(productId);
            promise.Always(TaskScheduler, (response, exception) =>
            {
                // Waiting on response to finish before we let the user make more purchases OR buys so we don't permit them to double-purchase weird situations
                IsPurchasingOrClaiming = false;
                // Once the claim comes back, the backend state has probably changed, so we need to refresh the offers list.
                MtxOfferModel.Current.RefreshCachedOffers();
            });

            // Claiming the purchase was initially asynchronous, but with a speedy response. Instead, we could just update the InventoryCache locally with the item(s) purchased.
            // Although in theory we could determine the newly acquired inventory items from the receipt, updating locally would in some ways add inefficiency since we'll 
            // be refreshing from the server when we're on the next page. But for things like unlocking the preview of an item to try on at a vendor, that might make more
            // sense. Actually we'd have to create a locally known bag ID as well
            promise.Then(TaskScheduler, (response) =>
            {
                Logger.Trace("Back from OfferService ClaimPurchase. Response not null: [{0}] Response purchases not null: [{1}]", (response != null), (response != null && response.Purchases != null));

                AnalyticEventUtils.ClaimedOffer(offerData, args.purchasedProduct, transactionId, response, this);
                // A null purchase list is taken as the backend agreeing to finish, so every
                // snapshotted transaction is confirmed and tracking is cleared.
                if(response.Purchases == null)
                {
                    // Basically we could not claim at this time but said to finish seeing the purchase...this means we could loosely call the transaction a success, so we need to cleanup all tracking for missed purchases
                    foreach(Product seenProduct in tempCopy.Values)
                    {
                        FinishedProcessingPurchase(seenProduct);
                    }
                    return;
                }

                ItemTable itemTable = GameShared.StaticDataProvider.Get<ItemTable>();
                HashSet<string> unknownTransactions = new HashSet<string>();
                for (int i = 0; i < response.Purchases.Length; ++i)
                {
                    ClaimedPurchase purchase = response.Purchases[i];
                    // Recorded before finishing, so any redelivery of this transaction returns
                    // Complete.
                    claimedTransactionIds.Add(purchase.TransactionId);
                    foreach (ServiceClients.Shared.Item item in purchase.ItemsGiven)
                    {
                        GameShared.Item itemDef = itemTable.Get(item.Def);
                        // Expires the bag of each granted item so the inventory is reloaded from
                        // the server.
                        InventoryCache.ExpireBagCache(itemDef.DefaultBag);
                    }
                    if (seenTransactions.TryGetValue(purchase.TransactionId, out Product wasSeenProduct))
                    {
                        Logger.Info("Finishing process of purchase with transaction id [{0}] and product id [{1}]", purchase.TransactionId, purchase.ProductId);
                        FinishedProcessingPurchase(wasSeenProduct);
                    }
                    else
                    {
                        Logger.Info("Found extra granted purchase with transaction id [{0}]. Attempting transaction restoration.", purchase.TransactionId);
                        // It references a product we're unaware of...was this promotional? We don't want to FinishedProcessingPurchase here until we can call RestoreTransactions
                        if (AllKnownProducts.All(p => !(p.definition.storeSpecificId ?? p.definition.id).Equals(purchase.ProductId)))
                        {
                            unknownTransactions.Add(purchase.ProductId);
                        }
                        DateTimeService dateTimeService = DateTimeService.Current;
                        DateTime now = dateTimeService.UtcNow;
                        // The cooldown keeps one claim response that lists several unknown
                        // purchases from triggering a restore for each of them.
                        if (now >= nextRestoreTransactionsTime)
                        {
                            // try to find and resolve whatever this is
                            AnalyticEventUtils.RestoreTransactions("FoundUnknownPurchaseInClaimResponse");
                            RestorePurchases();
                        }
                    }
                }

                if (unknownTransactions.Count > 0)
                {
                    // Adds the unknown products to the store catalog, so a later restore can
                    // deliver them to ProcessPurchase.
                    InitializeStoreItems(unknownTransactions, true);
                }
            }).Catch(TaskScheduler, (Exception exception) =>
            {
                // If we've gotten an http error from the backend, we can surface that information from the HttpProblemException 
                Logger.Error("Failed to claim purchase. [{0}]", exception.ToString());
                // The HTTP problem may arrive wrapped in another exception, so the inner exception
                // is checked as well.
                HttpProblemException hpException = exception as HttpProblemException ?? (exception.InnerException as HttpProblemException);
                if (hpException == null)
                {
                    Logger.Error("Unexpected exception type of [{0}]. Expecting an HttpProblemException as outer or inner exception.", exception.GetType().ToString());
                    return;
                }

                int status = (int)hpException.HttpProblem.StatusCode;
                // BadRequest checks the extra string --> "error": "bad_request_client"
                // Sadly our ErrorCode enum currently doesn't have a 400 entry, so this is just hard-coded to the "bad request" error code
                // We won't need this once this returns 410 for receipt already claimed (or something)
                // The other exceptions we at least know it was not claimed, no-credit-no-drink
                if ((status == 400 && "ERROR_CLIENT_BAD_REQUEST".Equals(hpException.HttpProblem.ErrorCode))
                    || status == 403)
                {
                    Logger.Info("Flushing failed claim for transaction ID [{0}] as we probably cannot resolve this error.", transactionId);
                    FinishedProcessingPurchase(transactionId);
                }
                else
                {
                    // Probably written to retry at some other point in this session. If still not claimable the Catch/Always clause will reset the track var to false so we can retry
                    Logger.Error("Not handling/flushing failed purchase claim with exception [{0}]", hpException.ToString());
                }

            });

            // Return Pending vs. Complete until later
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Store callback for a failed purchase. With ExistingPurchasePending another transaction
        /// is still open, so the busy flag stays set.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            DeviceIapFlowFinished?.Invoke(this, new DeviceIapFlowFinishedEventArgs(this, false, product, failureReason));
            if (failureReason != PurchaseFailureReason.ExistingPurchasePending)
            {
                IsPurchasingOrClaiming = false;
            }

            string productId = (product.definition.storeSpecificId ?? product.definition.id);
            MtxOfferModel.Current.ProductIdsToStoreData.TryGetValue(productId, out MtxOfferModel.StoreDisplayOfferData offerData);

            if (possiblePurchases.TryGetValue(productId, out Guid pairingGuid))
            {
                possiblePurchases.Remove(productId);
            }
            AnalyticEventUtils.BuyTapFailed(offerData, product, pairingGuid, failureReason);

            Logger.Info("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                product.definition.storeSpecificId, failureReason);
        }
        #endregion

        #region Private Methods

        private void OfferServiceOnOffersUpdated(object sender, OffersUpdatedEventArgs offersUpdatedEventArgs)
        {
            // An empty offer list would add no products, so it is skipped.
            if (offersUpdatedEventArgs.Offers == null
                || offersUpdatedEventArgs.Offers.Length == 0)
            {
                return;
            }
            // Queued on the task scheduler so the store calls run on the scheduler, not on the
            // thread that raised the offer event.
            TaskScheduler.QueueTask(() =>
            {
                InitializeStoreItems(offersUpdatedEventArgs.Offers.Select(o => o.ProductId), true);
            });
        }

        /// <summary>
        /// Has three states. When not started, products go into the builder and initialization
        /// begins. When initialized, they are fetched as extra products. While initializing, they
        /// are queued for OnInitialized. Every product is registered as consumable.
        /// </summary>
        private void InitializeStoreItems(IEnumerable<string> storeItemIdentifiers, bool finishStoreInitWhenDone = true)
        {
            if (!IsInitialized && !IsInitializing)
            {
                if(storeConfigBuilder == null)
                {
                    storeConfigBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                }
                foreach (string itemIdentifier in storeItemIdentifiers)
                {
                    storeConfigBuilder.AddProduct(itemIdentifier, ProductType.Consumable);
                }
                if (finishStoreInitWhenDone)
                {
                    // Sets the field directly, so no change notification is raised for
                    // IsInitializing here.
                    isInitializing = true;
                    UnityPurchasing.Initialize(this, storeConfigBuilder);
                }
            }
            else if(IsInitialized)
            {
                // Duplicate identifiers can occur, so a HashSet is used to collect the products.
                HashSet<ProductDefinition> productsToAdd = new HashSet<ProductDefinition>();
                foreach (string itemIdentifier in storeItemIdentifiers)
                {
                    productsToAdd.Add(new ProductDefinition(itemIdentifier, ProductType.Consumable));
                }
                
                if (productsToAdd.Count > 0)
                {
                    storeController.FetchAdditionalProducts(productsToAdd, SuccessfullyUpdatedProductsHandler, FailedToUpdateProductsHandler);
                }
            }
            else
            {
                if(productsToAddWhenDoneInitializing == null)
                {
                    productsToAddWhenDoneInitializing = new HashSet<ProductDefinition>();
                }
                productsToAddWhenDoneInitializing.UnionWith(storeItemIdentifiers.Select(id => new ProductDefinition(id, ProductType.Consumable)));
            }
        }

        private void FailedToUpdateProductsHandler(InitializationFailureReason initializationFailureReason)
        {
            Logger.Warn("Failed to updated products list due to {0}.", initializationFailureReason);
            return;
        }

        private void SuccessfullyUpdatedProductsHandler()
        {
            AllKnownProducts = storeController.products.all;
            return;
        }

        /// <summary>
        /// Returns false while a purchase or claim is in progress, when the store is not
        /// initialized, or when the product is missing or unavailable. Only one purchase runs at a
        /// time.
        /// </summary>
        public bool BuyProductID(string productId, Guid uiSourcePairingGuid)
        {
            if (IsPurchasingOrClaiming)
            {
                Logger.Warn("Cannot currently process additional purchases. Already pending a purchase or claim attempt.");
                return false;
            }
            if (IsInitialized)
            {
                Product product = storeController.products.WithID(productId);
                MtxOfferModel.Current.ProductIdsToStoreData.TryGetValue(productId, out MtxOfferModel.StoreDisplayOfferData offerData);

                if (product != null && product.availableToPurchase)
                {
                    Guid newTransactionPairingGuid = Guid.NewGuid();
                    possiblePurchases[product.definition.storeSpecificId ?? product.definition.id] = newTransactionPairingGuid;
                    AnalyticEventUtils.OfferBuyTap(offerData, product, newTransactionPairingGuid, uiSourcePairingGuid);

                    Logger.Trace("Purchasing product asynchronously: '{0}'", product.definition.id);
                    // Passes the player ID to the store along with the purchase request.
                    storeController.InitiatePurchase(product, AccountService.PlayerId.Value.ToString());

                    IsPurchasingOrClaiming = true;

                    return true;
                }
                else
                {
                    Logger.Warn("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                Logger.Error("BuyProductID FAIL. Not initialized.");
            }
            return false;
        }

        /// <summary>
        /// Restore purchases previously made by this customer. Some platforms automatically restore purchases, others don't.
        /// Apparently Apple isn't one of the ones that do.
        /// </summary>
        public void RestorePurchases()
        {
            // The extension provider exists only after initialization, so an early call just
            // returns.
            if (!IsInitialized)
            {
                Logger.Trace("RestorePurchases FAIL. Not initialized.");
                return;
            }
            // The cooldown starts even on platforms where nothing is restored.
            nextRestoreTransactionsTime = DateTimeService.Current.UtcNow + restoreTransactionsCooldown;

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                Logger.Trace("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = this.storeExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) => {
                    Logger.Trace("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                });
            }
            else
            {
                Logger.Trace("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        /// <summary>
        /// Call IStoreController.ConfirmPendingPurchase for a transactionId we've completely resolved to be pretty sure we won't process it again
        /// </summary>
        /// <param name="transactionId"></param>
        /// <remarks>
        /// Yeah I didn't design Product to have a short reference to transactionID for ease of use. 
        /// sure could use an extension method if desired. Could also store off products when we call
        /// BuyProductId Async, otherwise though I don't think there's a nice way to get back to one
        /// from a string transaction ID
        /// </remarks>
        protected void FinishedProcessingPurchase(string transactionId)
        {
            // Only transactions still held in seenTransactions can be confirmed from an ID,
            // because the store needs the Product object.
            if (seenTransactions.TryGetValue(transactionId, out Product seenProduct))
            {
                FinishedProcessingPurchase(seenProduct);
            }
            else
            {
                Logger.Error("Attempting to finish purchase for transaction ID {0} but it hasn't been seen yet!", transactionId);
            }
        }

        /// <summary>
        /// Confirms the transaction with the store, removes its tracking, and clears the pending
        /// flag once nothing is left pending.
        /// </summary>
        protected void FinishedProcessingPurchase(Product product)
        {
            if (String.IsNullOrEmpty(product.transactionID))
            {
                // In theory we should never see a product w/o a transaction ID, but if this ever actually comes to pass, we probably just need to revert to tracking them based on the product ID+Timestamp or something
                Logger.Error("Attempting to finish purchase for product ID {0} but no transaction ID is present! Did it get lost?", product.definition.storeSpecificId ?? product.definition.id);
            }
            // Confirmed even when the transaction ID is empty, so the store stops redelivering it.
            // Such a product is never removed from seenTransactions, so the pending flag stays
            // set.
            this.storeController.ConfirmPendingPurchase(product);
            if (!String.IsNullOrEmpty(product.transactionID))
            {
                // Likely the case for restored transactions
                seenTransactions.Remove(product.transactionID);
            }
            if (seenTransactions.Count == 0)
            {
                PlayerPrefs.DeleteKey(PendingPurchaseKey);
            }
        }

        /// <summary>
        /// Basically just release anything waiting on completion if we expect to link up the receipt to a user later
        /// </summary>
        /// <remarks>This doesn't guarantee that our server will get the receipt, just that we dont' think we'll see it again, so it'll be out of hand if we don't process it</remarks>
        public void FlushReceipts()
        {
            // Iterates over a copy because FinishedProcessingPurchase removes entries from the
            // dictionary.
            foreach(Product product in seenTransactions.Values.ToArray())
            {
                FinishedProcessingPurchase(product);
            }
        }
        #endregion
    }
}
