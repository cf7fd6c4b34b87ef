/*
 * Runs the banner editor. The BannerData component on the same object holds the design being
 * edited, and Awake points the player's banner camera at that same instance. Reset copies the
 * saved banner back in, and Random draws parts from ID lists built in Awake until no house banner
 * matches; both then ask the camera for a snapshot. Save first compares the design with the saved
 * banner and the house table, then, depending on a ripcord flag, either calls the player info
 * service directly or goes through the banner change item. Successful saves write the new
 * description into the player model, and on most paths into the allegiance model, then close the
 * panel.
 */
using System;
using System.Collections.Generic;
using GameClient;
using GameClient.Allegiance;
using GameShared;
using ServiceClients;
using System.Linq;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine.Logging;
using GamePlayerInfoServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    /// <summary>
    /// Banner editor. It edits the BannerData on this object and sends it to the service on save.
    /// </summary>
    public class BannermakerPanel : PanelViewTabbed
    {
        /// <summary>
        /// The Animator on this object gets the Activate trigger from BannerFlourish.
        /// </summary>
        [SerializeField]
        private GameObject BannerMesh;

        public BannerData BannerData
        {
            get
            {
                return this.bannerData;
            }
        }

        private ILogger Log { get; set; }

        /// <summary>
        /// Awake must run before any command is used, because the scheduler, the BannerData
        /// reference and the three ID lists read by save and random are only filled here.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Log = LogManager.GetLogger<BannermakerPanel>();
            // The save paths continue their promise callbacks on this scheduler.
            unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            // GetComponent looks only on this GameObject, so the BannerData must sit beside the
            // panel. Every command below reads and writes through it.
            bannerData = GetComponent<BannerData>();

            // The banner camera renders the same BannerData instance this panel edits.
            ServiceProvider.Current.GetRequiredService<PlayerModel>().BannerCamera.SetBannerMakerData(this.BannerData);

            // Backgrounds and colors take every ID in their tables. Sigils are filtered below.
            backgroundIDs = StaticDataProvider.Get<BannerBackgroundTable>().GetIDs().ToList();
            // Only sigils marked PlayerAllowed can be chosen at random.
            sigilIDs = StaticDataProvider.Get<BannerSigilTable>().Values.Where(x => x.PlayerAllowed).Select(x => x.DID).ToList();
            colorIDs = StaticDataProvider.Get<BannerColorTable>().GetIDs().ToList();
        }

        /// <summary>
        /// The command is created on first read and reused after that. Its argument is ignored.
        /// </summary>
        public ICommand SaveBannerCommand
        {
            get
            {
                if (this.saveBannerCommand == null)
                {
                    this.saveBannerCommand = new RelayCommand((object arg) =>
                        {
                            this.SaveBanner();
                        });
                }
                return this.saveBannerCommand;
            }
        }

        /// <summary>
        /// An unchanged banner just closes the panel. A design that matches a house banner is
        /// rejected before any request is sent.
        /// </summary>
        private void SaveBanner()
        {
            // Unchanged means all five parts equal the player's saved banner. In that case nothing
            // is sent to the service.
            if (BannerIsUnchanged(this.BannerData))
            {
                PanelViewService.Current.PanelViewStack.PopPanel();
            }
            else if (GetIsInHouseTable(this.BannerData))
            {
                // The error dialog is queued and the panel stays open, so the player can edit
                // again.
                ShowErrorDialog();
            }
            else
            {
                HandleBannerSaving();
            }
        }

        private static void ShowErrorDialog()
        {
            // Both texts come from localization keys. DidShow, by contrast, uses fixed text.
            InfoDialogModel informationalModel = new InfoDialogModel()
            {
                BodyText = LocalizationService.Current.Get("BANNERMAKER_ERROR"),
                ConfirmText = LocalizationService.Current.Get("ACCEPT_TEXT")
            };
            PanelOptions options = new PanelOptions()
            {
                panelType = PanelType.InfoDialog,
                DataContext = informationalModel
            };
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.EnqueuePanel(options);
        }

        private void HandleBannerSaving()
        {
            // The ripcord flag decides whether saving goes through the banner change item or
            // through the plain service call.
            if (RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment("ripcord_BannerChangeItem"))
            {
                SaveBannerWithItem();
            }
            else
            {
                SaveBannerWithoutItem();
            }
        }

        private void SaveBannerWithoutItem()
        {
            // A new description is built from the panel's five current parts and kept in the field
            // that the callbacks read.
            requestedBannerDesc = PrepareNewBannerDescRequest();
            GamePlayerInfoService service = ServiceProvider.Current.GetRequiredService<GamePlayerInfoService>();
            // requestedBannerDesc is a field, so the callbacks use whatever value it holds when
            // they run.
            service.SetBannerDeferredDEPRECATED(requestedBannerDesc)
                .Then(unityTaskScheduler, (resp) =>
                {
                    // This runs only after the service call succeeds, so the local models change
                    // only on success.
                    PlayerModel.Current.SetMyBanner(requestedBannerDesc);
                    // A leader's banner is also copied into the allegiance leader record so both
                    // displays agree.
                    if (AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID == PlayerModel.Current.MyPlayer.PlayerId)
                    {
                        AllegianceModel.Current.MyAllegiance.AllegianceLeader.BannerDescription = requestedBannerDesc;
                    }
                    // This is set for every player who saves, whether or not they are the leader.
                    AllegianceModel.Current.MyAllegiance.PlayerBannerDescription = requestedBannerDesc;
                    PanelViewService.Current.PanelViewStack.PopPanel();
                })
                .Catch((exc) =>
                {
                    // On failure the panel stays open and the local models keep the old banner.
                    Log.Error("Unable to save banner [{0}]! \n{1}", requestedBannerDesc, exc);
                    CommonErrorHandler.Handle(exc);
                });
        }

        private void SaveBannerWithItem()
        {
            requestedBannerDesc = PrepareNewBannerDescRequest();
            // If the player owns the item and still has the default banner, the item is used
            // without asking.
            if (ShouldSkipConfirmation())
            {
                UseBannerChangeItem();
                return;
            }

            // The dialog resolves to whether the player confirmed. It receives the requested
            // design and the banner change item record.
            UseBannerChangeItemDialog(requestedBannerDesc, unityTaskScheduler)
                .Then(unityTaskScheduler, (confirmed) =>
                {
                    // A declined dialog leaves the panel open and local models untouched.
                    if (!confirmed)
                    {
                        return;
                    }
                    // This confirmed path updates the allegiance records as well as the player.
                    // The skip-confirmation path below updates only the player and inventory.
                    PlayerModel.Current.SetMyBanner(requestedBannerDesc);
                    if (AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID == PlayerModel.Current.MyPlayer.PlayerId)
                    {
                        AllegianceModel.Current.MyAllegiance.AllegianceLeader.BannerDescription = requestedBannerDesc;
                    }
                    AllegianceModel.Current.MyAllegiance.PlayerBannerDescription = requestedBannerDesc;
                    PanelViewService.Current.PanelViewStack.PopPanel();
                })
                .Catch((exc) =>
                {
                    Log.Error("Unable to save banner [{0}]! \n{1}", requestedBannerDesc, exc);
                    CommonErrorHandler.Handle(exc);
                });
        }

        private BannerDesc PrepareNewBannerDescRequest()
        {
            return new BannerDesc
            {
                Background = BannerData.Background,
                Sigil = BannerData.Sigil,
                ColorPrimary = BannerData.PrimaryColor,
                ColorSecondary = BannerData.SecondaryColor,
                ColorSigil = BannerData.SigilColor
            };
        }

        /// <summary>
        /// Looks up the banner change item by its reserved ID and passes it, with three
        /// localization keys and the scheduler, to the shared banner change dialog.
        /// </summary>
        public IPromise<bool> UseBannerChangeItemDialog(BannerDesc desc, IUnityTaskScheduler scheduler)
        {
            Item item = StaticDataProvider.Get<ItemTable>().Get(ReservedDataID.BannerChange);
            return DialogUtils.BannerChangeDialog(desc, item, "BANNER_UPSELL_DIALOG_HEADER", "BANNER_UPSELL_BUY_DIALOG", "BANNER_UPSELL_USE_DIALOG", scheduler);
        }

        private bool ShouldSkipConfirmation()
        {
            // A player without the item is always shown the dialog.
            if (!global::ItemModel.Current.HasAnyOfItem(ReservedDataID.BannerChange))
            {
                return false;
            }
            else
            {
                BannerDesc defaultPlayerBanner = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner();
                // Only a player who still has the default banner skips the confirmation.
                return PlayerModel.Current.MyPlayer.BannerDescription.Equals(defaultPlayerBanner);
            }
        }

        private void UseBannerChangeItem()
        {
            InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
            GamePlayerInfoService service = ServiceProvider.Current.GetRequiredService<GamePlayerInfoService>();
            service.SetBannerDeferred(requestedBannerDesc, false)
                .Then(unityTaskScheduler, (inventoryResponse) =>
                {
                    // The panel closes before the cache and model are updated. The allegiance
                    // records are not changed on this path.
                    PanelViewService.Current.PanelViewStack.PopPanel();
                    // The response carries the inventory, which is set in place to reflect the
                    // item that was used.
                    inventoryCache.UpdateInventory(inventoryResponse, InventoryUpdateType.Set);
                    PlayerModel.Current.SetMyBanner(requestedBannerDesc);
                    DialogUtils.CreateCookie(LocalizationService.Current.Get("SUCCESS"), LocalizationService.Current.Get("BANNER_UPSELL_SAVED"), DialogUtils.CookieType.SLOW, string.Empty);
                })
                .Catch((exception) =>
                {
                    // A failure here only shows a cookie. The exception is neither logged nor
                    // passed to CommonErrorHandler, and the panel stays open.
                    DialogUtils.CreateCookie(LocalizationService.Current.Get("BANNERMAKER_ERROR_TITLE"), LocalizationService.Current.Get("BANNERMAKER_ERROR"), DialogUtils.CookieType.SLOW, string.Empty);
                });
        }

        public bool GetIsInHouseTable(BannerData bd)
        {
            // Arguments go in the five-ID overload's order: sigil, sigil color, primary,
            // secondary, background.
            return GetIsInHouseTable(bd.Sigil, bd.SigilColor, bd.PrimaryColor, bd.SecondaryColor, bd.Background);
        }

        /// <summary>
        /// True when all four sigil and color IDs match a house banner. The background counts only
        /// for houses with CheckBackground set.
        /// </summary>
        public bool GetIsInHouseTable(DataID sigil, DataID sigilColor, DataID primaryColor, DataID secondaryColor, DataID background)
        {
            // Returns on the first house that matches, and an empty table gives false. For
            // example, a house with CheckBackground false and the same sigil and three colors
            // matches a design with any background.
            foreach (BannerHouse it in StaticDataProvider.Get<BannerHouseTable>().Values)
            {
                if (it.BannerDesc.Sigil != sigil)
                {
                    continue;
                }
                if (it.BannerDesc.ColorSigil != sigilColor)
                {
                    continue;
                }
                if (it.BannerDesc.ColorPrimary != primaryColor)
                {
                    continue;
                }
                if (it.BannerDesc.ColorSecondary != secondaryColor)
                {
                    continue;
                }
                if (it.CheckBackground)
                {
                    if (it.BannerDesc.Background != background)
                    {
                        continue;
                    }
                }
                return true;
            }
            return false;
        }

        private bool BannerIsUnchanged(BannerData bd)
        {
            BannerDesc bannerDescription = ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.BannerDescription;
            // Compares all five parts with the saved banner. The sigil color is checked last.
            if (bd.Background.Equals(bannerDescription.Background) && bd.Sigil.Equals(bannerDescription.Sigil) && bd.PrimaryColor.Equals(bannerDescription.ColorPrimary) && bd.SecondaryColor.Equals(bannerDescription.ColorSecondary))
            {
                return bd.SigilColor.Equals(bannerDescription.ColorSigil);
            }
            return false;
        }

        public ICommand ResetBannerCommand
        {
            get
            {
                if (this.resetBannerCommand == null)
                {
                    this.resetBannerCommand = new RelayCommand((object arg) =>
                        {
                            this.ResetBanner();
                        });
                }
                return this.resetBannerCommand;
            }
        }
        private void ResetBanner()
        {
            // Each part goes through its BannerData setter, so each resolved record is refreshed
            // as well.
            BannerDesc bannerDescription = ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.BannerDescription;
            this.BannerData.Background = bannerDescription.Background;
            this.BannerData.Sigil = bannerDescription.Sigil;
            this.BannerData.PrimaryColor = bannerDescription.ColorPrimary;
            this.bannerData.SecondaryColor = bannerDescription.ColorSecondary;
            this.BannerData.SigilColor = bannerDescription.ColorSigil;
            // A snapshot is taken after every part is set, so the camera shows the full reset
            // design.
            ServiceProvider.Current.GetRequiredService<PlayerModel>().BannerCamera.TakeSnapshot();
        }

        /// <summary>
        /// Created lazily and cached like the save and reset commands.
        /// </summary>
        public ICommand RandomBannerCommand
        {
            get
            {
                if (this.randomBannerCommand == null)
                {
                    this.randomBannerCommand = new RelayCommand((object arg) =>
                        {
                            this.RandomBanner();
                        });
                }
                return this.randomBannerCommand;
            }
        }
        private void RandomBanner()
        {
            // The default banner only seeds the locals. The loop overwrites every one of them
            // before the first check.
            BannerDesc defaultPlayerBanner = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner();
            DataID sigil = defaultPlayerBanner.Sigil;
            DataID background = defaultPlayerBanner.Background;
            DataID primaryColor = defaultPlayerBanner.ColorPrimary;
            DataID secondaryColor = defaultPlayerBanner.ColorSecondary;
            DataID sigilColor = defaultPlayerBanner.ColorSigil;

            int index = 0;
            // Draws again until the result matches no house banner. This can only end if some
            // unreserved combination exists, and each list must be non-empty. Range with int
            // bounds excludes the upper bound, so the index stays valid.
            do
            {
                // For example, with 12 backgrounds Range returns 0 through 11.
                index = UnityEngine.Random.Range(0, backgroundIDs.Count);
                background = backgroundIDs[index];

                index = UnityEngine.Random.Range(0, sigilIDs.Count);
                sigil = sigilIDs[index];

                // The three colors are drawn independently, so two or all three may come out
                // equal.
                primaryColor = GetRandomColor();
                secondaryColor = GetRandomColor();
                sigilColor = GetRandomColor();

            }
            while (GetIsInHouseTable(sigil, sigilColor, primaryColor, secondaryColor, background));

            // Only the final, non-house combination is written to BannerData. The rejected draws
            // never reach the bound properties.
            this.BannerData.Background = background;
            this.BannerData.Sigil = sigil;
            this.BannerData.PrimaryColor = primaryColor;
            this.BannerData.SecondaryColor = secondaryColor;
            this.BannerData.SigilColor = sigilColor;

            ServiceProvider.Current.GetRequiredService<PlayerModel>().BannerCamera.TakeSnapshot();
        }

        private DataID GetRandomColor()
        {
            // Draws from every color ID in the table, with the same exclusive upper bound as
            // above.
            int index = UnityEngine.Random.Range(0, colorIDs.Count);
            return colorIDs[index];
        }

        private bool VerifyBanner(BannerData banner)
        {
            return true;
        }

        private void BannerFlourish()
        {
            BannerMesh.GetComponent<Animator>().SetTrigger("Activate");
        }

        public override void WillShow()
        {
            // An empty background name means the data was never filled in, so it is loaded from
            // the saved banner.
            if (string.IsNullOrEmpty(this.BannerData.Background.Name))
            {
                ResetBanner();
            }
            // This turns on the banner maker's banner on the camera before the base show runs.
            // WillHide turns it off again.
            ServiceProvider.Current.GetRequiredService<PlayerModel>().BannerCamera.EnableBannermakerBanner();
            base.WillShow();
        }

        public override void WillHide()
        {
            ServiceProvider.Current.GetRequiredService<PlayerModel>().BannerCamera.DisableBannermakerBanner();
            base.WillHide();
        }

        public override void DidShow()
        {
            // The flag lives on the player's saved description, so any later showing of this panel
            // also checks it.
            if (ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.BannerDescription.InvalidConfiguration)
            {
            	InfoDialogModel infoDialog = new InfoDialogModel();
            	PanelOptions panelOptions = new PanelOptions();
            	
            	infoDialog.BodyText = "Your previously saved Banner Combination is no longer valid. Please choose a new combination.";
	            infoDialog.ConfirmText = "OK";
	            
	            panelOptions.panelType = PanelType.InfoDialog;
	            panelOptions.DataContext = infoDialog;
	            
				ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.EnqueuePanel(panelOptions);
	            // The flag is cleared after queuing the notice so it appears only once.
	            ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.BannerDescription.InvalidConfiguration = false;
            }
            
        }

        // Private Members
        private List<DataID> backgroundIDs;
        private List<DataID> sigilIDs;
        private List<DataID> colorIDs;
        /// <summary>
        /// Stays null until Awake assigns it.
        /// </summary>
        private IUnityTaskScheduler unityTaskScheduler = null;
        /// <summary>
        /// Holds the latest save request. The callbacks of whichever save path is running read it.
        /// </summary>
        private BannerDesc requestedBannerDesc = null;
        private BannerData bannerData;
        /// <summary>
        /// The three commands are created lazily by their getters and kept for reuse.
        /// </summary>
        private ICommand saveBannerCommand;
        private ICommand resetBannerCommand;
        private ICommand randomBannerCommand;
    }
}
