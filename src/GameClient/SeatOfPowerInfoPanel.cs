/*
 * Backs an info panel for a single seat of power. Initialize hands over the seat's metadata, and
 * that setter fetches or creates the matching model entry and subscribes to its updates. Each
 * entry update, and each OnEnable, refreshes the panel's properties through SetProperty: map
 * rectangle, ownership, owner title, follower requirement and bestowable titles. While an entry is
 * attached, its seat ID is in the model's watch set and is moved to the front of the request list.
 * Commands clear the panel stack and jump to the seat on the combat map or the kingdom map, or
 * open a title info dialog.
 */
using System.Collections.Generic;
using System.Collections;
using GameClient.SeatsOfPower;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine;
using ValueOwner = Turbine.ComponentModel.IValueOwner<MapPresenter>;
using GameShared.Player;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    public partial class SeatOfPowerInfoPanel : PanelView, IInitializable
    {
        /// <summary>
        /// GoToLocation builds a 2x2 rect around the seat's center and passes these values to
        /// ExpandCentered, so they set the area that is preloaded and transitioned to when coming
        /// from another mode.
        /// </summary>
        private readonly int viewWidth = 10;
        private readonly int viewHeight = 18;

        /// <summary>
        /// Fetched in GoToLocation just before the coroutine starts; InitializeMapPresenter polls
        /// its Value until one exists.
        /// </summary>
        private IValueOwner<MapPresenter> presenter;

        private SeatsOfPowerModelEntry seatOfPower;
        public SeatsOfPowerModelEntry SeatOfPower {
            get { return seatOfPower; }
            set
            {
                // The getter on the next line still returns the old entry, because SetProperty has
                // not run yet, so the old seat's ID is what leaves the watch set and its handler
                // is what gets detached.
                if(seatOfPower != null) {
                    seatOfPower.OnUpdated -= SeatOfPowerModelEntry_OnUpdated;
                    SeatsOfPowerModel.Current.seatsWatching.Remove(SeatOfPower.SeatID);
                }
                SetProperty(ref seatOfPower, value, "SeatOfPower");
                if (seatOfPower != null) {
                    // The new seat is put first in the request list and then subscribed and
                    // watched. Assigning the same entry again runs both the detach and the attach
                    // steps.
                    SeatsOfPowerModel.Current.InsertSeatAtFrontOfRequestList(SeatOfPower.SeatID);
                    seatOfPower.OnUpdated += SeatOfPowerModelEntry_OnUpdated;
                    SeatsOfPowerModel.Current.seatsWatching.Add(SeatOfPower.SeatID);
                } 
            }
        }

        GameShared.SeatOfPowerMetadata seatStaticData;
        public GameShared.SeatOfPowerMetadata SeatStaticData {
            get { return seatStaticData; }
            set {
                SetProperty(ref seatStaticData, value, "SeatStaticData");
                // CanGoTo depends on SeatStaticData, so the command's can-execute state is
                // re-evaluated here. seatMapRectKnown is only recomputed by the next entry update.
                GoToLocationCommand.SafeUpdate();
                if (SeatStaticData != null) {
                    SeatsOfPowerModel model = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();
                    // A null metadata value clears the entry, which unsubscribes it and removes it
                    // from the watch set.
                    SeatOfPower = model.GetOrCreateEntry(SeatStaticData.DID);
                } else {
                    SeatOfPower = null;
                }
            }
        }

        #region SeatOfPowerDetailTitleManager

        private RelayCommand ownerTitleInfoCommand;
        public ICommand OwnerTitleInfoCommand {
            get {
                if (ownerTitleInfoCommand == null) {
                    ownerTitleInfoCommand = new RelayCommand(arg => ShowOwnerTitleInfoCommand());
                }
                return ownerTitleInfoCommand;
            }
        }

        /// <summary>
        /// Enqueues a TitleInfoDialog whose DataContext wraps the static owner title.
        /// SeatStaticData must be set, because it is dereferenced here.
        /// </summary>
        private void ShowOwnerTitleInfoCommand() {
            PanelOptions opt = new PanelOptions();
            opt.panelType = PanelType.TitleInfoDialog;
            opt.DataContext = new SeatOfPowerDetailTitleManager(SeatStaticData.OwnerTitle);
            PanelViewService.Current.PanelViewQueue.EnqueuePanel(opt);
        }

        #endregion

        #region GoToLocation

        private RelayCommand goToLocationCommand;
        public ICommand GoToLocationCommand {
            get {
                if(goToLocationCommand == null) {
                    // Its can-execute predicate is CanGoTo, so it stays disabled until a seat with
                    // a known map rect has been loaded.
                    goToLocationCommand = new RelayCommand(
                        arg => GoToLocation(),
                        arg => CanGoTo()
                    );
                }
                return goToLocationCommand;
            }
        }

        private RelayCommand goToKingdomMapLocationCommand;
        public ICommand GoToKingdomMapLocationCommand {
            get {
                if(goToKingdomMapLocationCommand == null) {
                    // It has no predicate, so this command always reports that it can execute.
                    goToKingdomMapLocationCommand = new RelayCommand(
                        arg => GoToKingdomMapLocation()
                    );
                }
                return goToKingdomMapLocationCommand;
            }
        }

        /// <summary>
        /// On the combat map, the active camera slides to the seat rect. In any other mode the
        /// scene must change first. For example, a center of (50,30) gives the rect (49,29,2,2),
        /// which is then expanded by viewWidth and viewHeight.
        /// </summary>
        private void GoToLocation() {
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();

            if(GameModeManager.Current.CurrentMode == eGameMode.CombatMap) {
				CameraTranslationControl translationControl = GameClient.CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().TranslationControl;
				
                translationControl.MoveTo(SeatMapRect);

			}else{
				MapRect location = new MapRect(seatMapRect.Center.x-1f, seatMapRect.Center.y-1f, 2.0f, 2.0f);
				location.ExpandCentered (viewWidth, viewHeight);

				presenter = ServiceProvider.Current.GetRequiredService<ValueOwner>();
				MonoBehaviourHost.Instance.StartCoroutine (InitializeMapPresenter (location));
            }
        }
		/// <summary>
		/// Yields one frame per check until the presenter has a value, then preloads the target
		/// area before starting the deferred transition into combat mode at that location.
		/// </summary>
		private IEnumerator InitializeMapPresenter(MapRect location){
			while (presenter.Value == null) {
				yield return null;
			}
			presenter.Value.PreloadArea (location);
            SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap, location);
        }

        /// <summary>
        /// In kingdom mode the pin is selected at once. Otherwise selection waits until the
        /// deferred scene transition resolves, and SeatOfPower is read at that moment, not at the
        /// click.
        /// </summary>
        private void GoToKingdomMapLocation() {
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();

            if(GameModeManager.Current.CurrentMode == eGameMode.Kingdom) {
                SelectKingdomMapPin(SeatOfPower.SoPStaticData.DID);
            }  else {
                SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.Kingdom, null).Then(() => {
                    SelectKingdomMapPin(SeatOfPower.SoPStaticData.DID);
                });
            }
        }

        private void SelectKingdomMapPin(DataID seatID) {
            SeatsOfPowerKingdomMapManager.ForceSelectPin(seatID);
        }

        #endregion

        #region SeatMap

        GameShared.Map.MapRect seatMapRect;
        public GameShared.Map.MapRect SeatMapRect {
            get { return seatMapRect; }
            set { SetProperty(ref seatMapRect, value, "SeatMapRect"); }
        }

        GameShared.Map.MapCoord seatMapCoordCenter;
        public GameShared.Map.MapCoord SeatMapCoordCenter {
            get { return seatMapCoordCenter; }
            set { SetProperty(ref seatMapCoordCenter, value, "SeatMapCoordCenter"); }
        }

        GameShared.Map.MapCoord seatMapCoord;
        public GameShared.Map.MapCoord SeatMapCoord {
            get { return seatMapCoord; }
            set { SetProperty(ref seatMapCoord, value, string.Empty); }
        }

        #endregion

        #region Private Info

        bool isOwnedByNPC;
        public bool IsOwnedByNPC {
            get { return isOwnedByNPC; }
            set { SetProperty(ref isOwnedByNPC, value, "IsOwnedByNPC"); }
        }

        NotifyList<SeatOfPowerDetailTitleManager> titlesList = new NotifyList<SeatOfPowerDetailTitleManager>();
        public NotifyList<SeatOfPowerDetailTitleManager> TitlesList {
            get { return titlesList; }
            set { SetProperty(ref titlesList, value, "TitlesList"); }
        }

        NotifyList<SeatOfPowerDetailPropertyManager> regionBuffList = new NotifyList<SeatOfPowerDetailPropertyManager>();
        public NotifyList<SeatOfPowerDetailPropertyManager> RegionBuffList {
            get { return regionBuffList; }
            set { SetProperty(ref regionBuffList, value, "RegionBuffList"); }
        }

        string ownerTitle;
        public string OwnerTitle {
            get { return ownerTitle; }
            set { SetProperty(ref ownerTitle, value, "OwnerTitle"); }
        }

        string ownerIcon;
        public string OwnerIcon {
            get { return ownerIcon; }
            set { SetProperty(ref ownerIcon, value, "OwnerIcon"); }
        }

        string sopInactiveMessage;
        public string SoPInactiveMessage {
            get { return sopInactiveMessage; }
            set { SetProperty(ref sopInactiveMessage, value, "SoPInactiveMessage"); }
        }

        string followerRequirement;
        public string FollowerRequirement {
            get { return followerRequirement; }
            set { SetProperty(ref followerRequirement, value, "FollowerRequirement"); }
        }

        string ownerTag;
        public string OwnerTag {
            get { return ownerTag; }
            set { SetProperty(ref ownerTag, value, "OwnerTag"); }
        }
        #endregion

        #region Seat updates

        /// <summary>
        /// Written by the entry update handler and read by CanGoTo. It is false until an update
        /// finds a rect for the seat.
        /// </summary>
        private bool seatMapRectKnown;

        /// <summary>
        /// Fills the panel from the seat's static data and its model entry; runs whenever the
        /// entry updates and when the panel is enabled again.
        /// </summary>
        private void SeatOfPowerModelEntry_OnUpdated(SeatsOfPowerModelEntry entry) {
            if (SeatOfPower == null || SeatStaticData == null) {
                return;
            }

            // The seat's place on the map comes from the translated seat table; a seat without
            // one cannot be travelled to.
            GameShared.Map.MapRect bounds;
            // When the lookup fails, SeatMapRect and the two coords keep whatever values they had
            // before.
            seatMapRectKnown = StaticDataProvider.Get<SeatOfPowerTranslatedDataTable>().TryGetRect(SeatStaticData.DID.ID, out bounds);
            if (seatMapRectKnown) {
                SeatMapRect = bounds;
                SeatMapCoordCenter = bounds.Center;
                SeatMapCoord = bounds.Position;
            }
            // seatMapRectKnown may have just changed, so the command's enabled state is refreshed
            // again.
            GoToLocationCommand.SafeUpdate();

            // An empty owner GUID is how an NPC-held seat is detected.
            IsOwnedByNPC = SeatOfPower.OwnerIID == System.Guid.Empty;
            OwnerTag = SeatOfPower.OwnerTag;
            OwnerTitle = SeatOfPower.FriendlyTitle;
            FollowerRequirement = SeatStaticData.RequiredAllegianceSize.ToString();

            // Cleared and rebuilt so repeated updates never duplicate titles.
            TitlesList.Clear();
            foreach (DataID title in SeatStaticData.BestowableTitles) {
                TitlesList.Add(new SeatOfPowerDetailTitleManager(title));
            }
        }

        private bool CanGoTo() {
            return SeatStaticData != null && seatMapRectKnown;
        }

        #endregion

        #region Panel Interface

        /// <summary>
        /// The argument is cast to SeatOfPowerMetadata; null passes the cast and leaves the panel
        /// with no seat. The assignment triggers the lookup, subscription and watch steps in the
        /// setters above.
        /// </summary>
        public void Initialize(object arg, object panelType) {
            SeatStaticData = (SeatOfPowerMetadata)arg;
            SoPInactiveMessage = StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("SoPLockedLocalizationKey").ID).StringValue;   
        }

        /// <summary>
        /// The handler ignores its argument and reads SeatOfPower, so passing null still refreshes
        /// everything from the current seat.
        /// </summary>
        public void OnEnable() {
            if (SeatStaticData != null) {
                SeatOfPowerModelEntry_OnUpdated(null);
            }
        }

        public override void WillShow() {
            base.WillShow();
        }

        public override void DidShow() {
            base.DidShow();
        }

        public override void WillHide() {
            base.WillHide();
        }

        public override void DidHide() {
            // Only the watch set is updated here. The OnUpdated subscription stays in place until
            // SeatOfPower is reassigned.
            SeatsOfPowerModel.Current.seatsWatching.Remove(SeatOfPower.SeatID);
            base.DidHide();
        }
        #endregion
    }
}
