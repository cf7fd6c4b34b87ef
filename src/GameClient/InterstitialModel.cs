/*
 * Decides when the interstitial offer panel opens, both on its own and when asked for.
 * WarmupDeferred waits until the offer and activity caches hold data, then tries to show the top
 * offer. If showing is blocked for a reason that can pass (a panel is open, a purchase is running,
 * the game is loading), a pending flag is set. Handlers hooked onto the panel stack, panel queue,
 * feedback stack and purchase state retry that pending prompt whenever those change. A separate
 * command, with looser rules, lets the player open the interstitial by hand.
 */
using System;
using System.ComponentModel;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient
{
    [Service]
    public class InterstitialModel : NotificationObject, IInitializeService
    {
        private enum CanShowInterstitialResultReason
        {
            /// <summary>
            /// Each check in CanShowInterstitial reports the first rule that failed. NewAccount is
            /// reported when the HideInterstitial preference key exists.
            /// </summary>
            Yes,
            InWrongGameMode,
            NoOffer,
            AlreadyShowingAPanel,
            ProcessingPurchase,
            NewAccount
        }

        /// <summary>
        /// Set when an automatic show was blocked for a reason that can pass. It is cleared just
        /// before the retry.
        /// </summary>
        private bool pendingInterstitialPrompt;
        protected ICommand showInterstitialCommand;
        /// <summary>
        /// The two waiting flags are set by WarmupDeferred. Each is cleared by its own property
        /// handler, and whichever cache fills last triggers the show.
        /// </summary>
        private bool waitingForActivities;
        private bool waitingForOffers;

        public InterstitialModel(GameModeManager manager, PanelViewService panelService, MtxOfferModel mtxOfferModel, ActivitiesModel activitiesModel, IUnityTaskScheduler scheduler,
            ILogManager logManager)
        {
            Logger = logManager.GetLogger<InterstitialModel>();
            GameModeManager = manager;
            PanelViewService = panelService;
            ActivitiesModel = activitiesModel;
            MtxOfferModel = mtxOfferModel;
            UnityScheduler = scheduler;
        }

        public static InterstitialModel Current
        {
            get { return Turbine.ServiceProvider.Current.GetService<InterstitialModel>(); }
        }

        private GameModeManager GameModeManager { get; set; }
        private PanelViewService PanelViewService { get; set; }
        private ActivitiesModel ActivitiesModel { get; set; }
        private MtxOfferModel MtxOfferModel { get; set; }
        private IUnityTaskScheduler UnityScheduler { get; set; }
        private ILogger Logger { get; set; }

        public ICommand ShowInterstitialCommand
        {
            get
            {
                if (showInterstitialCommand == null)
                {
                    // Creating the command also subscribes to game mode and purchase state
                    // changes. Those hooks appear the first time anything reads this property,
                    // which includes WarmupDeferred and every refresh.
                    showInterstitialCommand = new RelayCommand(
                        arg => ShowInterstitialManually(), arg => CanManuallyShowInterstitial());

                    GameModeManager.PropertyChanged += GameModeManager_PropertyChanged;
                    IapService.Current.PropertyChanged += IapService_PropertyChanged;
                }

                return showInterstitialCommand;
            }
        }

        /// <summary>
        /// Hooks any stack or queue that already exists, then listens for replacements. If the
        /// feedback stack is not created yet, it waits for PanelViewService to report it.
        /// </summary>
        public void Initialize()
        {
            if (PanelViewService.PanelViewStack != null)
            {
                UpdatePanelViewStackHooks(PanelViewService.PanelViewStack);
            }

            PanelViewService.OnPanelViewStackChanged += PanelViewService_PanelViewStackChanged;

            if (PanelViewService.PanelViewQueue != null)
            {
                UpdatePanelViewQueueHooks(PanelViewService.PanelViewQueue);
            }

            PanelViewService.OnPanelViewQueueChanged += PanelViewService_PanelViewQueueChanged;

            if (PanelViewService.FeedbackStack == null)
            {
                PanelViewService.PropertyChanged += PanelViewService_PropertyChanged;
            }
            else
            {
                UpdateFeedbackStackHooks();
            }
        }

        private void IapService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Purchase state changes can lift the ProcessingPurchase block on a pending prompt.
            if ("IsPurchasingOrClaiming".Equals(e.PropertyName))
            {
                RefreshCanShowInterstitialAndShowIfPending();
            }
        }

        /// <summary>
        /// One handler serves the panel stack, the panel queue and the feedback stack, and reacts
        /// only to CurrentPanelType.
        /// </summary>
        private void PanelViewStack_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if ("CurrentPanelType".Equals(propertyChangedEventArgs.PropertyName))
            {
                RefreshCanShowInterstitialAndShowIfPending();
            }
        }

        private void RefreshCanShowInterstitialAndShowIfPending()
        {
            ShowInterstitialCommand.SafeUpdate();
            // The flag is cleared before the push, so a change event raised while the panel is
            // pushed cannot start a second push.
            if (pendingInterstitialPrompt && CanShowInterstitial())
            {
                pendingInterstitialPrompt = false;
                ShowInterstitialDeferred();
            }
        }

        private void GameModeManager_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A mode change only refreshes the command. Pending prompts are retried only by panel
            // and purchase events.
            if ("CurrentMode".Equals(propertyChangedEventArgs.PropertyName))
            {
                ShowInterstitialCommand.SafeUpdate();
            }
        }

        private void PanelViewService_PanelViewStackChanged(PanelViewStack panelViewStack)
        {
            UpdatePanelViewStackHooks(panelViewStack);
            RefreshCanShowInterstitialAndShowIfPending();
        }

        private void UpdatePanelViewStackHooks(PanelViewStack panelViewStack)
        {
            // Removing the handler before adding it keeps one subscription when the same object is
            // reported again. Removing a handler that is not attached does nothing.
            panelViewStack.PropertyChanged -= PanelViewStack_PropertyChanged;
            panelViewStack.PropertyChanged += PanelViewStack_PropertyChanged;
        }

        private void PanelViewService_PanelViewQueueChanged(PanelViewQueue panelViewQueue)
        {
            UpdatePanelViewQueueHooks(panelViewQueue);
            RefreshCanShowInterstitialAndShowIfPending();
        }

        private void UpdatePanelViewQueueHooks(PanelViewQueue panelViewQueue)
        {
            panelViewQueue.PropertyChanged -= PanelViewStack_PropertyChanged;
            panelViewQueue.PropertyChanged += PanelViewStack_PropertyChanged;
        }

        private void PanelViewService_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if ("FeedbackStack".Equals(propertyChangedEventArgs.PropertyName))
            {
                UpdateFeedbackStackHooks();
                // A one-shot handler: once the feedback stack exists, it is hooked and this
                // listener is removed.
                PanelViewService.PropertyChanged -= PanelViewService_PropertyChanged;
            }
        }

        private void UpdateFeedbackStackHooks()
        {
            PanelViewService.FeedbackStack.PropertyChanged -= PanelViewStack_PropertyChanged;
            PanelViewService.FeedbackStack.PropertyChanged += PanelViewStack_PropertyChanged;
            RefreshCanShowInterstitialAndShowIfPending();
        }

        public IPromise WarmupDeferred()
        {
            Logger.Trace("Interstitial Warmup");
            ShowInterstitialCommand.SafeUpdate();
            if (MtxOfferModel.TopOffer != null)
            {
                Logger.Trace("Received valid offers!");
                // If an entry is running or the feedback queue is empty, the show is
                // fire-and-forget and an already completed promise is returned. Otherwise the
                // caller gets the push promise and waits for it.
                if (FeedbackPriorityQueue.Current.CurrentlyRunningEntry != null || FeedbackPriorityQueue.Current.GetEntryCountForAllPriorities() == 0)
                {
                    OnOfferServicesReadyDeferred(FeedbackPriority.RewardLarge);
                    return Promise.FromSuccess();
                }
                else
                {
                    return OnOfferServicesReadyDeferred(FeedbackPriority.RewardLarge);
                }
            }

            Logger.Trace("Waiting on valid offers!");
            // With no top offer yet, the show waits on the offer cache, and on the activity cache
            // too when that is empty.
            waitingForOffers = true;

            if (ActivitiesModel.ActiveCachedActivities.Count == 0)
            {
                Logger.Trace("Also waiting on valid activities!");
                waitingForActivities = true;
                // The handler is attached before the refresh so that a change raised by the
                // refresh itself is still seen. Offers follow the same pattern below.
                ActivitiesModel.PropertyChanged += ActivitiesModelOnPropertyChanged;
                ActivitiesModel.RefreshCachedActivities();
            }

            MtxOfferModel.PropertyChanged += MtxOfferModelOnPropertyChanged;
            MtxOfferModel.RefreshCachedOffers();

            // Returns at once in this path. The show happens later from the handlers.
            return Promise.FromSuccess();
        }

        private void MtxOfferModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if ("TopOffer".Equals(propertyChangedEventArgs.PropertyName) && MtxOfferModel.TopOffer != null)
            {
                waitingForOffers = false;
                MtxOfferModel.PropertyChanged -= MtxOfferModelOnPropertyChanged;
                // Example: activities were empty, so both flags were set. If offers arrive first,
                // nothing is shown; the later activity event clears its flag, sees
                // waitingForOffers is false, and shows.
                if (!waitingForActivities)
                {
                    OnOfferServicesReadyDeferred(FeedbackPriority.RewardLarge);
                }
            }
        }

        private void ActivitiesModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName.Equals("ActiveCachedActivities") && ActivitiesModel.ActiveCachedActivities.Count > 0)
            {
                waitingForActivities = false;
                ActivitiesModel.PropertyChanged -= ActivitiesModelOnPropertyChanged;
                if (!waitingForOffers)
                {
                    OnOfferServicesReadyDeferred(FeedbackPriority.RewardLarge);
                }
            }
        }

        private IPromise OnOfferServicesReadyDeferred(FeedbackPriority priority = FeedbackPriority.RewardLarge)
        {
            Logger.Trace("Offer & activity service caches are ready!");
            CanShowInterstitialResultReason reason;
            if (CanShowInterstitial(out reason))
            {
                return ShowInterstitialDeferred(priority);
            }

            // Only reasons that can clear later set the pending flag. NoOffer, NewAccount, and
            // modes other than Loading drop the prompt.
            if (reason == CanShowInterstitialResultReason.AlreadyShowingAPanel ||
                reason == CanShowInterstitialResultReason.ProcessingPurchase ||
                (reason == CanShowInterstitialResultReason.InWrongGameMode && GameModeManager.CurrentMode == eGameMode.Loading))
            {
                pendingInterstitialPrompt = true;
            }

            return Promise.FromSuccess();
        }

        private bool CanShowInterstitial()
        {
            CanShowInterstitialResultReason reason;
            return CanShowInterstitial(out reason);
        }

        private bool CanShowInterstitial(out CanShowInterstitialResultReason resultReason)
        {
            var currentMode = GameModeManager.CurrentMode;
            // Loading is allowed here, so an automatic show can be attempted during loading. The
            // checks run in order and the first failure decides the reason; for example, Loading
            // with a panel on the stack gives AlreadyShowingAPanel.
            if (currentMode != eGameMode.City && currentMode != eGameMode.CombatMap && currentMode != eGameMode.Loading)
            {
                resultReason = CanShowInterstitialResultReason.InWrongGameMode;
                return false;
            }

            if (IapService.Current.IsPurchasingOrClaiming)
            {
                resultReason = CanShowInterstitialResultReason.ProcessingPurchase;
                return false;
            }

            if (MtxOfferModel.TopOffer == null)
            {
                resultReason = CanShowInterstitialResultReason.NoOffer;
                return false;
            }

            if (PlayerPrefs.HasKey("HideInterstitial"))
            {
                resultReason = CanShowInterstitialResultReason.NewAccount;
                return false;
            }

            // Both the queue and the stack must exist and show PanelType.Invalid, meaning nothing
            // is displayed. A null queue or stack counts as busy.
            if (PanelViewService.PanelViewQueue == null || PanelViewService.PanelViewQueue.CurrentPanelType != PanelType.Invalid ||
                PanelViewService.PanelViewStack == null || PanelViewService.PanelViewStack.CurrentPanelType != PanelType.Invalid)
            {
                resultReason = CanShowInterstitialResultReason.AlreadyShowingAPanel;
                return false;
            }

            resultReason = CanShowInterstitialResultReason.Yes;
            return true;
        }

        private bool CanManuallyShowInterstitial()
        {
            CanShowInterstitialResultReason reason;
            return CanManuallyShowInterstitial(out reason);
        }

        private bool CanManuallyShowInterstitial(out CanShowInterstitialResultReason resultReason)
        {
            var currentMode = GameModeManager.CurrentMode;
            // The manual rules differ from the automatic ones: Loading is refused, the
            // HideInterstitial key is ignored, and only an interstitial already on the feedback
            // stack blocks, so other panels do not.
            if (currentMode != eGameMode.City && currentMode != eGameMode.CombatMap)
            {
                resultReason = CanShowInterstitialResultReason.InWrongGameMode;
                return false;
            }

            if (IapService.Current.IsPurchasingOrClaiming)
            {
                resultReason = CanShowInterstitialResultReason.ProcessingPurchase;
                return false;
            }

            if (MtxOfferModel.TopOffer == null)
            {
                resultReason = CanShowInterstitialResultReason.NoOffer;
                return false;
            }

            if (PanelViewService == null || PanelViewService.FeedbackStack == null ||
                PanelViewService.FeedbackStack.CurrentPanelType == PanelType.InterstitialPanel)
            {
                resultReason = CanShowInterstitialResultReason.AlreadyShowingAPanel;
                return false;
            }

            resultReason = CanShowInterstitialResultReason.Yes;
            return true;
        }

        public void ShowInterstitialNoPriorityQueue()
        {
            if (PanelViewService == null)
            {
                return;
            }

            var displayInfo = MtxOfferModel.TopOffer;
            if (displayInfo != null)
            {
                PanelOptions options = new PanelOptions
                {
                    ModelInitArg = displayInfo,
                    panelType = PanelType.InterstitialPanel
                };
                // Pushes through PushPanelDeferred with no priority or display mode.
                PanelViewService.FeedbackStack.PushPanelDeferred(options);
            }
        }

        public void ShowInterstitialManually()
        {
            if (PanelViewService == null)
            {
                return;
            }

            var displayInfo = MtxOfferModel.TopOffer;
            if (displayInfo != null)
            {
                PanelOptions options = new PanelOptions
                {
                    ModelInitArg = displayInfo,
                    panelType = PanelType.InterstitialPanel
                };
                var displayMode = GetDisplayMode();
                // The result of the push is not used.
                PanelViewService.FeedbackStack.PushPanel(options, FeedbackPriority.RewardLarge, displayMode);
            }
        }

        private IPromise ShowInterstitialDeferred(FeedbackPriority priority = FeedbackPriority.RewardLarge)
        {
            var displayInfo = MtxOfferModel.TopOffer;
            if (displayInfo != null)
            {
                PanelOptions options = new PanelOptions
                {
                    ModelInitArg = displayInfo,
                    panelType = PanelType.InterstitialPanel
                };
                var displayMode = GetDisplayMode();
                // The caller can wait on this push. With no offer, an already completed promise
                // comes back.
                return PanelViewService.FeedbackStack.PushPanel(options, priority, displayMode).ToTypeless();
            }

            return Promise.FromSuccess();
        }

        private eGameMode GetDisplayMode()
        {
            eGameMode displayMode;
            // City and CombatMap pass Invalid. Every other mode, FTUE and Loading included, passes
            // City.
            switch (GameModeManager.CurrentMode)
            {
                case eGameMode.City:
                case eGameMode.CombatMap:
                    displayMode = eGameMode.Invalid;
                    break;
                case eGameMode.FTUE:
                default:
                    displayMode = eGameMode.City;
                    break;
            }
            return displayMode;
        }
    }
}
