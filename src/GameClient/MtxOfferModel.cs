/*
 * Keeps a client-side list of purchasable store offers, pairing each offer from the offer service
 * with the scheduled activity that enables it and with the platform IAP product that supplies its
 * localized price. Offers arrive through the offer service's OffersUpdated event and are handed to
 * the Unity task scheduler before they are stored in CachedOffers. That setter, and changes to the
 * activities model's CachedActivities, both rebuild the product-id dictionary and the
 * SortOrder-descending list, whose first entry becomes TopOffer. Refreshes are requested by a
 * 45-second coroutine and by every read of CachedOffers, but are only sent once the 15-minute
 * cooldown has passed. The store commands wrap panel navigation so that entering and leaving the
 * store are logged under one Guid.
 */
using ActivitySchedulerServiceClient;
using FulfillServiceClient;
using GameShared;
using OfferServiceClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity.Styling;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.Purchasing;
using Turbine;

namespace GameClient
{
    /// <summary>
    /// Resolved through ServiceProvider, as Current shows, and the constructor starts the refresh
    /// coroutine.
    /// </summary>
    [Service]
    public class MtxOfferModel : DisposableNotificationObject
    {
        /// <summary>
        /// How fast we should refresh things like the pricing information for known platforms.
        /// </summary>
        private readonly TimeSpan refreshCooldown = TimeSpan.FromMinutes(15);

        /// <summary>
        /// The coroutine wakes this often, but AttemptRefresh only sends a request once
        /// refreshCooldown has elapsed, so coroutine-driven fetches happen roughly every 15 minutes
        /// plus up to 45 seconds.
        /// </summary>
        private const int RefreshIntervalInSeconds = 45;

        private ActivitiesModel activitiesModel;

        /// <summary>
        /// A command that brings us all the way out of the Offer Store.
        /// </summary>
        protected ICommand clearPanelsCommand;

        /// <summary>
        /// Starts empty rather than null so RehookOffersAndActivities can iterate it before the
        /// first fetch has returned.
        /// </summary>
        private ReadOnlyCollection<Offer> cachedOffers = new ReadOnlyCollection<Offer>(new Offer[0]);
        /// <summary>
        /// Cleared by OnDisposed; RefreshCoroutine reads it after each wait and breaks out of its
        /// loop when it is false.
        /// </summary>
        private bool continueRefreshing = true;
        private DateTimeService dateTimeService;
        private IapService iapService;
        /// <summary>
        /// Starts as an already resolved promise so the first RefreshCachedOffers continuation runs
        /// at once. Later fetches are chained behind whatever fetch this holds.
        /// </summary>
        private IPromise getOffersPromise = Promise.FromSuccess();
        /// <summary>
        /// Defaults to DateTime.MinValue, so the first AttemptRefresh always sees more than
        /// refreshCooldown elapsed and triggers a fetch.
        /// </summary>
        private DateTime lastRefresh;
        private ILogger logger;
        private OfferService offerService;

        /// <summary>
        /// A command that brings us back to the top of the panel stack.
        /// </summary>
        protected ICommand popPanelCommand;

        /// <summary>
        /// The product ids and their respective store display data.
        /// </summary>
        private NotifyDictionary<string, StoreDisplayOfferData> productIdsToStoreData
            = new NotifyDictionary<string, StoreDisplayOfferData>();

        /// <summary>
        /// Lock on this whenever we are refreshing cached offer stuff to avoid quick succession refresh calls creating a ton of promises
        /// </summary>
        private object refreshLock = new object();

        /// <summary>
        /// A command to display the MTX store screen.
        /// </summary>
        private ICommand showOfferStoreCommand;

        /// <summary>
        /// The Unity task scheduler for this service.
        /// </summary>
        private IUnityTaskScheduler taskScheduler;

        /// <summary>
        /// A notification-enabled, sorted view of the productIdsToStoreData values.
        /// </summary>
        private NotifyList<StoreDisplayOfferData> sortedStoreData = new NotifyList<StoreDisplayOfferData>();

        /// <summary>
        /// The first entry of the sorted store data, updated whenever that list changes.
        /// </summary>
        private StoreDisplayOfferData topOffer;

        public MtxOfferModel(ILogManager logManager, IUnityTaskScheduler taskScheduler, OfferService offerService,
            DateTimeService dateTimeService, ActivitiesModel activitiesModel, IapService iapService)
        {
            logger = logManager.GetLogger(GetType());
            this.taskScheduler = taskScheduler;
            this.offerService = offerService;
            this.dateTimeService = dateTimeService;
            this.activitiesModel = activitiesModel;

            // The handler does not touch state directly; it queues the update on the task
            // scheduler.
            this.offerService.OffersUpdated += OfferService_OffersUpdated;
            this.activitiesModel.PropertyChanged += ActivitiesModel_PropertyChanged;

            this.iapService = iapService;
            // Hooked before any data arrives so TopOffer follows the list from its first insert.
            SortedStoreData.CollectionChanged += SortedStoreData_CollectionChanged;
            // The coroutine waits before its first AttemptRefresh, so an earlier fetch only
            // happens if CachedOffers is read or RefreshCachedOffers is called.
            taskScheduler.StartCoroutine(RefreshCoroutine());
        }

        //used for analytic tracking
        public Guid StoreOpeningPairingGuid { get; private set; }

        /// <summary>
        /// A command to display the MTX store screen.
        /// </summary>
        public ICommand ShowOfferStoreCommand
        {
            get
            {
                // Created lazily on first access and reused afterwards.
                if (showOfferStoreCommand == null)
                {
                    PanelViewStack pvStack = PanelViewService.Current.PanelViewStack;

                    // Can only execute while the store is not the current panel, which stops it
                    // being pushed twice.
                    var command = new RelayCommand(arg => ShowMtxPanel(), arg => pvStack.CurrentPanelType != PanelType.OfferStorePanel);
                    pvStack.PropertyChanged += (s, e) =>
                    {
                        // Re-evaluates CanExecute only when the current panel type changes, so
                        // bound buttons enable or disable as the store opens and closes.
                        if (nameof(PanelViewStack.CurrentPanelType).Equals(e.PropertyName))
                            command.SafeUpdate();
                    };
                    showOfferStoreCommand = command;
                }

                return showOfferStoreCommand;
            }
        }

        /// <summary>
        /// Wraps the panel stack's clear panels command so that leaving the store is tracked for analytics.
        /// </summary>
        public ICommand ClearPanelsCommand
        {
            get
            {
                if (clearPanelsCommand == null)
                {
                    PanelViewStack pvs = PanelViewService.Current.PanelViewStack;
                    // Logs the store exit with the Guid set by ShowMtxPanel, then delegates to the
                    // panel stack's own clear command. CanExecute mirrors that command.
                    clearPanelsCommand = new RelayCommand(
                        arg =>
                        {
                            AnalyticEventUtils.ExitOfferStore(StoreOpeningPairingGuid);

                            pvs.ClearPanelsCommand.Execute(arg);
                        }, arg => pvs.ClearPanelsCommand.CanExecute(arg));

                    // Forwards the stack command's CanExecuteChanged so bound controls refresh
                    // with it.
                    pvs.ClearPanelsCommand.CanExecuteChanged += (o, args) => clearPanelsCommand.SafeUpdate();
                }
                return clearPanelsCommand;
            }
        }

        public ICommand PopPanelCommand
        {
            get
            {
                if (popPanelCommand == null)
                {
                    PanelViewStack pvs = PanelViewService.Current.PanelViewStack;
                    // Same pattern as ClearPanelsCommand, but it delegates to the stack's pop
                    // command: the exit is logged before the panel is popped.
                    popPanelCommand = new RelayCommand(
                        arg =>
                        {
                            AnalyticEventUtils.ExitOfferStore(StoreOpeningPairingGuid);

                            pvs.PopPanelCommand.Execute(arg);
                        }, arg => pvs.PopPanelCommand.CanExecute(arg));

                    pvs.PopPanelCommand.CanExecuteChanged += (o, args) => popPanelCommand.SafeUpdate();
                }
                return popPanelCommand;
            }
        }

        /// <summary>
        /// Keyed by offer ProductId. RehookOffersAndActivities and RemoveOffer change its contents
        /// in place, so a property change is raised only if the whole dictionary is replaced.
        /// </summary>
        public NotifyDictionary<string, StoreDisplayOfferData> ProductIdsToStoreData
        {
            get
            {
                return productIdsToStoreData;
            }
            private set
            {
                SetProperty(ref productIdsToStoreData, value, nameof(ProductIdsToStoreData));
            }
        }

        /// <summary>
        /// Get the current list of all offers.
        /// </summary>
        public NotifyList<StoreDisplayOfferData> SortedStoreData
        {
            get { return sortedStoreData; }
        }

        /// <summary>
        /// The entry with the highest SortOrder, or null when the sorted list is empty.
        /// </summary>
        public StoreDisplayOfferData TopOffer
        {
            get
            {
                return topOffer;
            }
            private set
            {
                SetProperty(ref topOffer, value, nameof(TopOffer));
            }
        }

        /// <summary>
        /// Gets cached information about all offers.
        /// </summary>
        /// <value>The cached offers.</value>
        public ReadOnlyCollection<Offer> CachedOffers
        {
            get
            {
                // A read can start a background fetch, but the current snapshot is returned
                // straight away; fetched data only shows up later through OffersUpdated.
                AttemptRefresh();
                return cachedOffers;
            }

            private set
            {
                // Passes OnOffersUpdated so that assigning a new collection rebuilds the display
                // data.
                SetProperty(ref cachedOffers, value, nameof(CachedOffers), OnOffersUpdated);
            }
        }

        public static MtxOfferModel Current
        {
            get { return ServiceProvider.Current.GetRequiredService<MtxOfferModel>(); }
        }

        /// <summary>
        /// A method that handles "show mtx panel" logic.
        /// </summary>
        public void ShowMtxPanel()
        {
            PanelViewStack pvStack = PanelViewService.Current.PanelViewStack;
            // Guard against pushing a second store panel on top of an open one.
            if (pvStack.CurrentPanelType != PanelType.OfferStorePanel)
            {
                var panelOptions = new PanelOptions
                {
                    panelType = PanelType.OfferStorePanel
                };
                Guid storeGuid = Guid.NewGuid();
                // The Guid is stored before the push finishes, so the exit commands can pair with
                // it even while the panel is still opening.
                StoreOpeningPairingGuid = storeGuid;
                PanelViewService.Current.PanelViewStack.PushPanelDeferred(panelOptions)
                    .Then(() =>
                    {
                        // Uses the local copy, so the enter event keeps this opening's Guid even
                        // if the store is opened again before the push resolves.
                        AnalyticEventUtils.EnterOfferStore(storeGuid);
                    });
            }
        }

        /// <summary>
        /// Updates the TopOffer property to the first entry of the sorted store data.
        /// </summary>
        private void SortedStoreData_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDisposed)
                return;

            // Runs on every list change, including the Clear and AddRange in ReSortList. TopOffer
            // therefore passes through null and then settles on the new first entry.
            TopOffer = SortedStoreData.Count > 0 ? SortedStoreData[0] : null;
        }

        private void OnOffersUpdated(ReadOnlyCollection<Offer> oldOffers, ReadOnlyCollection<Offer> newOffers)
        {
            if (IsDisposed)
                return;

            if (newOffers != null)
                RehookOffersAndActivities();
        }

        private void ActivitiesModel_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (IsDisposed)
                return;

            // Only a change to CachedActivities triggers a rebuild; other activity properties are
            // ignored.
            if (propertyChangedEventArgs.PropertyName.Equals(nameof(ActivitiesModel.CachedActivities)))
                RehookOffersAndActivities();
        }

        /// <summary>
        /// Merges CachedOffers with cached activities into the dictionary and sorted list. Example:
        /// with offers A and B whose activities have SortOrder 3 and 7, and an older entry C that
        /// is no longer offered, C is removed and the list ends as B, A. If activities are not
        /// cached yet, it returns and existing entries stay as they are.
        /// </summary>
        private void RehookOffersAndActivities()
        {
            // Reading the property here also goes through AttemptRefresh.
            var newOffers = CachedOffers;
            var cachedActivities = activitiesModel.CachedActivities;
            if (cachedActivities == null)
            {
                return;
            }

            var seenOfferIds = new Dictionary<string, StoreDisplayOfferData>();

            foreach (Offer offer in newOffers)
            {
                string productId = offer.ProductId;
                long offerId = offer.OfferDefId;
                // Takes the first activity whose EnabledDataIds contains the offer's def id;
                // offers with no such activity are skipped and logged.
                var activity = cachedActivities.FirstOrDefault(a => a.EnabledDataIds != null && a.EnabledDataIds.Contains(offerId));
                if (activity == null)
                {
                    logger.Warn("Received an offer without a corresponding activity! Will not be shown in the store. Offer def ID: [{0}] using product ID: [{1}]. Is this an out-of-sync issue between what the client has cached for offer & activity services?", offerId, productId);
                    continue;
                }

                // Existing entries are updated in place, so objects the UI already holds stay the
                // same and only their properties change.
                if (productIdsToStoreData.TryGetValue(productId, out StoreDisplayOfferData newStoreData))
                {
                    newStoreData.UpdateOffer(offer);
                    newStoreData.UpdateAssociatedActivity(activity);
                    // If two offers share a product id, the second finds the entry made by the
                    // first and updates it, so the last one wins.
                    seenOfferIds[productId] = newStoreData;
                }
                else
                {
                    var offerData = new StoreDisplayOfferData(offer, activity);
                    productIdsToStoreData.Add(productId, offerData);
                    AddToSortedList(offerData);
                    seenOfferIds[productId] = offerData;
                }
            }

            // Validate the list by cleaning up stale  entries
            var staleKeys = productIdsToStoreData.Keys.Where(k => !seenOfferIds.ContainsKey(k)).ToArray();
            // The keys were copied with ToArray, so the dictionary is not being enumerated while
            // entries are removed here.
            foreach(string key in staleKeys)
            {
                var toRemove = productIdsToStoreData[key];
                productIdsToStoreData.Remove(key);
                SortedStoreData.Remove(toRemove);
            }

            // AddToSortedList only places new entries; updated entries may have a changed
            // SortOrder, so the whole list is sorted again.
            ReSortList();
        }

        /// <summary>
        /// Inserts before the first entry with a strictly lower SortOrder, so a new entry goes
        /// after existing entries with the same order. Example: for orders [9, 5, 5, 2], a new 5 is
        /// inserted at index 3, before the 2.
        /// </summary>
        private void AddToSortedList(StoreDisplayOfferData offerData)
        {
            for (int i = 0; i < SortedStoreData.Count; i++)
            {
                if (offerData.AssociatedActivity.SortOrder > SortedStoreData[i].AssociatedActivity.SortOrder)
                {
                    SortedStoreData.Insert(i, offerData);
                    return;
                }
            }
            SortedStoreData.Add(offerData);
        }

        private void ReSortList()
        {
            // OrderByDescending is stable, so entries with equal SortOrder keep their current
            // relative order.
            var newOrder = SortedStoreData.OrderByDescending(s => s.AssociatedActivity.SortOrder).ToArray();
            SortedStoreData.Clear();
            SortedStoreData.AddRange(newOrder);
        }

        private void OfferService_OffersUpdated(object sender, OffersUpdatedEventArgs offersUpdatedEventArgs)
        {
            if (IsDisposed)
            {
                return;
            }

            // The cache is set on the task scheduler rather than inside the event. Disposal is
            // checked again because it can happen between queuing the task and running it.
            taskScheduler.QueueTask(() =>
            {
                if (IsDisposed)
                {
                    return;
                }

                // A null offer list is treated as empty. If activities are cached, the stale-key
                // pass then removes every entry.
                CachedOffers = new ReadOnlyCollection<Offer>(offersUpdatedEventArgs.Offers ?? new Offer[0]);

                logger.Trace("Retrieved and cached updated offer info from the offer Service.");
            });
        }

        /// <summary>
        /// If the last refresh was longer ago than refreshCooldown refresh our info.
        /// </summary>
        private void AttemptRefresh()
        {
            if (IsDisposed)
                return;

            // A refresh needs strictly more than refreshCooldown since the last fetch started.
            if (refreshCooldown < dateTimeService.UtcNow - lastRefresh)
                RefreshCachedOffers();
        }

        /// <summary>
        /// Public callers bypass the cooldown. This method never writes CachedOffers itself; the
        /// fetched offers come back through the OffersUpdated event.
        /// </summary>
        public void RefreshCachedOffers()
        {
            if (IsDisposed)
                return;

            lock (refreshLock)
            {
                getOffersPromise.Then(() =>
                {
                    // lastRefresh is stamped when the fetch starts, not when it succeeds, so the
                    // cooldown also holds back retries after a failure.
                    lastRefresh = dateTimeService.UtcNow;
                    getOffersPromise = offerService.GetOffersDeferred(iapService.StorePlatform).Then(
                        () => logger.Trace("Successfully refreshed cached offers.")).Catch(
                            ex => logger.Warn("Failed to retrieve offers: {0}", ex));
                });
            }
        }

        public void RemoveOffer(string productId)
        {
            // Removes the entry from both collections and does nothing for an unknown id. The next
            // rebuild adds it again if the offer is still in CachedOffers.
            if (ProductIdsToStoreData.TryGetValue(productId, out StoreDisplayOfferData dataToRemove))
            {
                SortedStoreData.Remove(dataToRemove);
                ProductIdsToStoreData.Remove(productId);
            }
        }

        /// <summary>
        /// Run by the task scheduler as a Unity coroutine. The loop ends on disposal or when
        /// continueRefreshing is cleared, and both are checked only after each wait.
        /// </summary>
        private IEnumerable RefreshCoroutine()
        {
            while (!IsDisposed)
            {
                yield return new WaitForSeconds(RefreshIntervalInSeconds);

                if (continueRefreshing)
                {
                    AttemptRefresh();
                }
                else
                {
                    break;
                }
            }
        }

        protected override void OnDisposed()
        {
            base.OnDisposed();
            // Unhooks the handlers attached in the constructor so a disposed model stops reacting
            // to offers, activities and list changes.
            if (offerService != null)
                offerService.OffersUpdated -= OfferService_OffersUpdated;

            if (activitiesModel != null)
                activitiesModel.PropertyChanged -= ActivitiesModel_PropertyChanged;

            if (SortedStoreData != null)
                SortedStoreData.CollectionChanged -= SortedStoreData_CollectionChanged;

            continueRefreshing = false;
        }

        public class StoreDisplayOfferData : NotificationObject
        {
            /// <summary>
            /// Maps a price tier name to the gold that counts as the base amount. Offers whose tier
            /// is not listed get no base and bonus split.
            /// </summary>
            private static readonly Dictionary<string, uint> TiersToBaseGold = new Dictionary<string, uint>
            {
                {"Tier1", 100},
                {"Tier5", 500},
                {"Tier10", 1000},
                {"Tier20", 2000},
                {"Tier50", 5000},
                {"Tier100", 10000}
            };

            private ScheduledActivity associatedActivity;

            /// <summary>
            /// The base gold reward contained in the offer's bundle.
            /// </summary>
            private long? baseGoldReward;

            /// <summary>
            /// The bonus gold reward contained in the offer's bundle.
            /// </summary>
            private long? bonusGoldReward;

            /// <summary>
            /// The product associated with our product ID/
            /// </summary>
            private Product product;

            /// <summary>
            /// The raw offer object being given to us as input.
            /// </summary>
            private Offer rawOfferData;

            /// <summary>
            /// The gold we grant. Containted within the bundle.
            /// </summary>
            private long rewardedGoldQuantity;

            /// <summary>
            /// Items that come from buying this offer.
            /// </summary>
            private List<StoreDisplayItemData> rewardedItems;

            /// <summary>
            /// Stays empty until a matching IAP product is found.
            /// </summary>
            private string priceString = string.Empty;

            /// <summary>
            /// The RawOfferData setter already tries to find the product and builds the item data,
            /// before AssociatedActivity is set. The subscription below catches a product list that
            /// arrives later.
            /// </summary>
            public StoreDisplayOfferData(Offer sourceOffer, ScheduledActivity associatedActivity)
            {
                RawOfferData = sourceOffer;
                AssociatedActivity = associatedActivity;
                IapService.Current.PropertyChanged += IapServicePropertyChanged;
                if (IapService.Current.AllKnownProducts != null)
                    RefreshProduct();
            }

            public ScheduledActivity AssociatedActivity { get {
                    return associatedActivity;
                } private set {
                    SetProperty(ref associatedActivity, value, nameof(AssociatedActivity));
                } }

            /// <summary>
            /// The source offer info we are encapsulating.
            /// </summary>
            public Offer RawOfferData { get { return rawOfferData; }

            // Every offer update rebuilds the item and gold data. The product is only looked up
            // again if none has been found yet.
            private set
            {
                SetProperty(ref rawOfferData, value, nameof(RawOfferData));
                RefreshProduct();
                RefreshItemData();
            } }

            public long RewardedGoldQuantity { get { return rewardedGoldQuantity; }

            // Splits the gold into base and bonus. Example: tier "Tier10" and 1200 gold gives base
            // 1000 and bonus 200; 1000 gold gives base 1000 and no bonus; 800 gold gives neither,
            // because the base would be more than the total.
            private set
            {
                SetProperty(ref rewardedGoldQuantity, value, nameof(RewardedGoldQuantity));
                if (rawOfferData != null && TiersToBaseGold.TryGetValue(rawOfferData.PriceTier, out uint priceTier) && priceTier <= value)
                    BaseGoldReward = priceTier;
                else
                    BaseGoldReward = null;

                if (BaseGoldReward is long baseReward)
                {
                    var bonusReward = value - BaseGoldReward.Value;
                    BonusGoldReward = bonusReward > 0 ? bonusReward : (long?)null;
                }
                else
                {
                    BonusGoldReward = null;
                }
            } }

            public long? BaseGoldReward { get { return baseGoldReward; } private set { SetProperty(ref baseGoldReward, value, nameof(BaseGoldReward)); } }

            public long? BonusGoldReward { get { return bonusGoldReward; } private set { SetProperty(ref bonusGoldReward, value, nameof(BonusGoldReward)); } }

            public List<StoreDisplayItemData> RewardedItems { get { return rewardedItems; } private set { SetProperty(ref rewardedItems, value, nameof(RewardedItems)); } }

            /// <summary>
            /// The IAP product associated with our productId.
            /// </summary>
            public Product Product
            {
                get
                {
                    // Reading the property tries the lookup again while no product has been found.
                    RefreshProduct();
                    return product;
                }
                private set
                {
                    SetProperty(ref product, value, nameof(Product));
                    // A null product leaves the previous PriceString in place.
                    if (value != null)
                        PriceString = value.metadata.localizedPriceString;
                }
            }

            /// <summary>
            /// The localized string of the current price.
            /// </summary>
            public string PriceString { get { return priceString; } private set { SetProperty(ref priceString, value, nameof(PriceString)); } }

            /// <summary>
            /// Gold entries are added up and shown separately, for example 500 and 200 gold entries
            /// give 700. Every other entry becomes a StoreDisplayItemData looked up in the item
            /// table. RewardedGoldQuantity is reset to 0 first, and each addition goes through its
            /// setter, so base and bonus are recomputed every time.
            /// </summary>
            private void RefreshItemData()
            {
                // Lift the gold out of the bundle so it can be displayed at the top.
                RewardedGoldQuantity = 0;
                FulfillResponse.Bundle fulfillBundle = RawOfferData.FulfillResponse;
                var discreteItems = new List<StoreDisplayItemData>();
                ItemTable itemTable = GameShared.StaticDataProvider.Get<ItemTable>();
                foreach (var rewardedItem in fulfillBundle.Items)
                {
                    if (ReservedDataID.CurrencyGold.ID.Equals(rewardedItem.Def))
                    {
                        RewardedGoldQuantity += rewardedItem.Quantity;
                    }
                    else
                    {
                        Item item = itemTable.Get(rewardedItem.Def);
                        var rewardedItemData = new StoreDisplayItemData(item, rewardedItem.Quantity, rewardedItem.Level);
                        discreteItems.Add(rewardedItemData);
                    }
                }
                RewardedItems = discreteItems;
            }

            private void RefreshProduct()
            {
                // Once a product is found it is never looked up again. This holds up because
                // UpdateOffer rejects a change of product id.
                if (product == null)
                {
                    IapService iapServiceInstance = IapService.Current;
                    if (RawOfferData == null || !iapServiceInstance.IsInitialized || iapServiceInstance.AllKnownProducts == null)
                        return;

                    // Compares the store-specific id when there is one, otherwise the generic
                    // product id, against the offer's ProductId.
                    Product matchingProduct = Array.Find(iapServiceInstance.AllKnownProducts,
                         storeProduct => (storeProduct.definition.storeSpecificId ?? storeProduct.definition.id).Equals(RawOfferData.ProductId));
                    Product = matchingProduct;
                }
            }

            private void IapServicePropertyChanged(object o, PropertyChangedEventArgs propertyChangedEventArgs)
            {
                if (nameof(IapService.AllKnownProducts).Equals(propertyChangedEventArgs.PropertyName))
                {
                    RefreshProduct();
                    // Unsubscribes after the first change to AllKnownProducts, whether or not a
                    // matching product was found.
                    IapService.Current.PropertyChanged -= IapServicePropertyChanged;
                }
            }

            /// <summary>
            /// Modify all of the calculated data in this object with a newer version of the same offer.
            /// </summary>
            public void UpdateOffer(Offer newOffer)
            {
                // Only the same product may be swapped in. RehookOffersAndActivities looks entries
                // up by ProductId, so its calls always match.
                if (RawOfferData != null && RawOfferData.ProductId != newOffer.ProductId)
                    throw new ArgumentException(string.Format("When updating offer, new product ID of {0} did not match old ID of {1}!", newOffer.ProductId, RawOfferData.ProductId));

                RawOfferData = newOffer;
            }

            public void UpdateAssociatedActivity(ScheduledActivity newActivity)
            {
                AssociatedActivity = newActivity;
            }
        }

        /// <summary>
        /// A distillation of ServiceClients.Shared.Item down into just the information we want for the ui.
        /// </summary>
        public class StoreDisplayItemData : NotificationObject
        {
            private Item item;
            private int level;
            private long quantity;

            /// <summary>
            /// A level of 0 is replaced by the item's Quality.
            /// </summary>
            public StoreDisplayItemData(Item item, long quantity, int level)
            {
                Item = item;
                Quantity = quantity;
                Level = level;
                if (Level == 0)
                    Level = Item.Quality;
            }

            public Item Item { get { return item; } private set { SetProperty(ref item, value, nameof(Item)); } }

            public long Quantity { get { return quantity; } private set { SetProperty(ref quantity, value, nameof(Quantity)); } }

            public int Level { get { return level; } private set { SetProperty(ref level, value, nameof(Level)); } }
        }
    }
}
