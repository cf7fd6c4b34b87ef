/*
 * Shows one store offer as a panel. A StoreDisplayOfferData arrives through Initialize; setting it
 * starts a coroutine that replaces the splash, subject and icon textures, and it also derives the
 * offer's pricing tier. Each frame Update recomputes the whole seconds left on the offer. The same
 * pairing Guid is passed to the enter and exit analytics calls and to the purchase request, so
 * those events can be matched. A successful device purchase queues an IAP notification panel and
 * pops this view from the feedback stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.UI.Activities;
using GameClient;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Interstitial
{
    public class InterstitialView : PanelView, IInitializable
    {
        private Texture2D iconImage;

        [SerializeField]
        private RawImage iconImageComponent;

        /// <summary>
        /// Replaced with a fresh Guid on every Initialize call; it stays empty until then.
        /// </summary>
        private Guid pairingGuid = Guid.Empty;

        private ILogger logger;

        private int offerPricingTier;
        protected ICommand popPanelCommand;

        private int remainingOfferTime;

        private Texture2D screenImage;

        [SerializeField]
        private RawImage screenImageComponent;

        private MtxOfferModel.StoreDisplayOfferData storeDisplayData;
        private Texture2D subjectImage;

        [SerializeField]
        private RawImage subjectImageComponent;

        public ICommand PopPanelCommand
        {
            // Built on first read. It captures the feedback stack that exists at that moment and
            // wraps its pop command, so an exit analytics event is sent before each pop.
            get
            {
                if (popPanelCommand == null)
                {
                    var fs = PanelViewService.Current.FeedbackStack;
                    popPanelCommand = new RelayCommand(arg =>
                                                       {
                                                           AnalyticEventUtils.ExitInterstitial(StoreDisplayData, pairingGuid);
                                                           fs.PopPanelCommand.Execute(arg);
                                                       }, arg => fs.PopPanelCommand.CanExecute(arg));

                    // Forwards the wrapped command's CanExecuteChanged so that buttons bound to
                    // this command re-query CanExecute.
                    fs.PopPanelCommand.CanExecuteChanged += (o, args) => popPanelCommand.SafeUpdate();
                }

                return popPanelCommand;
            }
        }

        public int RemainingOfferTime
        {
            get { return remainingOfferTime; }
            // Written only by Update, and clamped there to zero or more.
            private set { SetProperty(ref remainingOfferTime, value); }
        }

        public int OfferPricingTier
        {
            get { return offerPricingTier; }
            set { SetProperty(ref offerPricingTier, value); }
        }

        public Texture2D ScreenImage
        {
            get { return screenImage; }
            // Tints the RawImage white while a texture is set and clear while it is null, so an
            // empty component draws nothing. The component checks let the setter run when no
            // component is assigned in the inspector.
            private set
            {
                SetProperty(ref screenImage, value);
                if (value != null && screenImageComponent != null)
                {
                    screenImageComponent.color = Color.white;
                }
                else if (value == null && screenImageComponent != null)
                {
                    screenImageComponent.color = Color.clear;
                }
            }
        }

        
        public Texture2D SubjectImage
        {
            get { return subjectImage; }
            // Same white or clear tint rule as ScreenImage, applied to the subject component.
            private set
            {
                SetProperty(ref subjectImage, value);
                if (value != null && subjectImageComponent != null)
                {
                    subjectImageComponent.color = Color.white;
                }
                else if (value == null && subjectImageComponent != null)
                {
                    subjectImageComponent.color = Color.clear;
                }
            }
        }


        public Texture2D IconImage
        {
            get { return iconImage; }
            // Same white or clear tint rule as ScreenImage, applied to the icon component.
            private set
            {
                SetProperty(ref iconImage, value);
                if (value != null && iconImageComponent != null)
                {
                    iconImageComponent.color = Color.white;
                }
                else if (value == null && iconImageComponent != null)
                {
                    iconImageComponent.color = Color.clear;
                }
            }
        }

        public MtxOfferModel.StoreDisplayOfferData StoreDisplayData
        {
            get { return storeDisplayData; }
            // The change callback starts the texture fetch and the pricing tier update whenever a
            // new value is stored.
            set { SetProperty(ref storeDisplayData, value, "StoreDisplayData", StoreDisplayData_Changed); }
        }

        /// <summary>
        /// Called by the panel system with the model argument. Any other argument type is logged as
        /// an error and leaves the previous display data in place.
        /// </summary>
        public void Initialize(object arg, object panelType)
        {
            var displayData = arg as MtxOfferModel.StoreDisplayOfferData;
            if (displayData != null)
            {
                StoreDisplayData = displayData;
            }
            else
            {
                logger.Error("{0} was initialized with arg of type {1}: Expects type {2}!", GetType(), arg.GetType(), typeof(MtxOfferModel.StoreDisplayOfferData));
            }

            // A new Guid for each showing, so enter, exit and purchase events from different
            // showings are kept apart.
            pairingGuid = Guid.NewGuid();
            AnalyticEventUtils.EnterInterstitial(displayData, pairingGuid);
        }

        private void StoreDisplayData_Changed()
        {
            BeginUiTextureFetch();
            UpdatePricingTier();
        }

        private void UpdatePricingTier()
        {
            try
            {
                // Enum.Parse turns a PriceTier string that names a PricingTier member, or holds a
                // number, into that member's integer value.
                OfferPricingTier = (int)Enum.Parse(typeof(PricingTier), StoreDisplayData.RawOfferData.PriceTier);
            }
            catch (Exception e)
            {
                // Null, empty or unknown tier strings throw inside Enum.Parse, and the tier then
                // falls back to 1.
                OfferPricingTier = 1;
                logger.Trace("Invalid Pricing Tier. Error: ", e);
            }
        }

        private void BeginUiTextureFetch()
        {
            // The coroutine runs on the shared Unity task scheduler.
            Turbine.ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().StartCoroutine(BeginUiTextureFetchCoroutine());
        }

        private void DestroyCurrentImages()
        {
            if (ScreenImage != null)
            {
                // The property is cleared before Destroy, so the component is tinted clear and the
                // view never holds a destroyed texture.
                var tempImage = ScreenImage;
                ScreenImage = null;
                Destroy(tempImage);
            }

            if (IconImage != null)
            {
                var tempImage = IconImage;
                IconImage = null;
                Destroy(tempImage);
            }

            if (SubjectImage != null)
            {
                var tempImage = SubjectImage;
                SubjectImage = null;
                Destroy(tempImage);
            }
        }

        /// <summary>
        /// Loads the three offer textures. It waits one frame first, so several quick changes to
        /// StoreDisplayData lead to one load.
        /// </summary>
        private IEnumerable BeginUiTextureFetchCoroutine()
        {
            var displayData = StoreDisplayData;
            if (displayData == null)
            {
                // With no data, the old images are destroyed only if the data is still null one
                // frame later.
                yield return null;
                if (StoreDisplayData == null)
                {
                    DestroyCurrentImages();
                }

                yield break;
            }

            yield return null;
            // Data that changed during the wait belongs to a newer coroutine, which does the load
            // instead of this one.
            if (displayData != StoreDisplayData)
            {
                yield break;
            }

            DestroyCurrentImages();

            // The three loads run side by side. Each one assigns its own property when its promise
            // completes, in whatever order they finish.
            ActivityUtils.BeginLoadingTextureFromUrl(displayData.AssociatedActivity.SplashScreenUrl, ActivityUtils.SplashScreenWidth, ActivityUtils.SplashScreenHeight,
                                                     ActivityUtils.GetSolidTextureFormat()).Then(tex => { ScreenImage = tex; });

            ActivityUtils.BeginLoadingTextureFromUrl(displayData.AssociatedActivity.SplashSubjectUrl, ActivityUtils.SplashSubjectWidth, ActivityUtils.SplashSubjectHeight,
                                                     ActivityUtils.GetTransparentTextureFormat()).Then(tex => { SubjectImage = tex; });

            ActivityUtils.BeginLoadingTextureFromUrl(displayData.AssociatedActivity.Icon, ActivityUtils.IconWidth, ActivityUtils.IconHeight, ActivityUtils.GetSolidTextureFormat()).Then(tex =>
                                                                                                                                                { IconImage = tex; });

            // Cleanup starts one frame after the loads begin.
            yield return null;

            ActivityUtils.BeginGarbageCleanup();
        }

        public void Awake()
        {
            logger = LogManager.GetLogger(GetType().FullName);
            if (screenImageComponent != null)
            {
                // Components start out clear, so nothing shows before the first texture arrives.
                screenImageComponent.color = Color.clear;
            }
            if (subjectImageComponent != null)
            {
                subjectImageComponent.color = Color.clear;
            }
            if (iconImageComponent != null)
            {
                iconImageComponent.color = Color.clear;
            }
        }

        public void PurchaseProduct()
        {
            var iapService = Turbine.ServiceProvider.Current.GetRequiredService<IapService>();
            // The handler is attached before BuyProductID so the finish event is not missed. If
            // BuyProductID returns false, it is removed again.
            iapService.DeviceIapFlowFinished += IapService_DeviceIapFlowFinished;
            if (!iapService.BuyProductID(StoreDisplayData.RawOfferData.ProductId, pairingGuid))
            {
                iapService.DeviceIapFlowFinished -= IapService_DeviceIapFlowFinished;
            }
        }

        private void IapService_DeviceIapFlowFinished(object sender, DeviceIapFlowFinishedEventArgs e)
        {
            // A one-shot handler: it detaches itself through the service named in the event args.
            // A failed purchase leaves the panel open.
            e.IapService.DeviceIapFlowFinished -= IapService_DeviceIapFlowFinished;
            if (e.PurchaseSucceeded)
            {
                // The notification is queued at RewardMedium, and this panel then closes.
                PanelOptions options = new PanelOptions{panelType = PanelType.IAPNotification, ModelInitArg = new IAPNotificationModel(StoreDisplayData)};
                PanelViewService.Current.NotificationQueue.EnqueuePanel(options, FeedbackPriority.RewardMedium);
                ClosePanel();
            }
        }

        public void ClosePanel()
        {
            AnalyticEventUtils.ExitInterstitial(StoreDisplayData, pairingGuid);
            PanelViewService.Current.FeedbackStack.PopPanel();
        }

        private void Update()
        {
            if (StoreDisplayData == null)
            {
                RemainingOfferTime = 0;
            }
            else
            {
                // Seconds left, rounded up and floored at zero. For example, 90.2 s shows 91, and
                // -2.5 s rounds up to -2 and is then clamped to 0.
                var fullTimeSpan = StoreDisplayData.RawOfferData.AvailableUntilTime - DateTimeService.Current.UtcNow;
                RemainingOfferTime = (int)Math.Max(0, Math.Ceiling(fullTimeSpan.TotalSeconds)); //Ceiling to round up from 0.9 seconds left, so that UI would say 1, not 0.
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The fetched textures are destroyed along with the view.
            DestroyCurrentImages();
        }
    }
}
