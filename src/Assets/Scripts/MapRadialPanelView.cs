/*
 * Context menu for one map node category: it listens to the shared MapSelectionModel and turns its
 * Active flag on only while the selected node type's RadialUI equals MyDataID. The Active setter
 * drives all visibility. Showing moves the panel above the selected tile and runs the WillShow,
 * Show and DidShow steps; hiding runs the matching hide steps. MyDataID must be assigned before
 * selection events arrive, since Active is only recomputed when SelectedNodeType changes. Each
 * button command is a lazily built RelayCommand; most open a dialog, profile, scene or mode and
 * then set Active to false so the menu closes.
 */
using System;
using System.ComponentModel;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using UnityEngine;
using GameShared;
using System.Collections.Generic;
using GameClient;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameClient.Allegiance;
using GameClient.Map;
using GameClient.SeatsOfPower;
using GameShared.Error;
using GameShared.Player;
using GameShared.Map;
using MarchServiceClient;

namespace Assets.Scripts {
    /// <summary>
    /// Radial menu for one RadialUI ID; it shows itself only while the selected node type uses that
    /// ID.
    /// </summary>
    class MapRadialPanelView : PanelView {
        /// <summary>
        /// Resolved once in Start and read by the selection handler, by placement and by
        /// SelectionData; OnDestroy uses it to unsubscribe.
        /// </summary>
        MapSelectionModel mapSelectionModel;
        /// <summary>
        /// The RadialUI ID this instance answers to; a selected node type matches when its RadialUI
        /// equals this value.
        /// </summary>
        DataID myDataID;

        /// <summary>
        /// Backing value for Active; it is written only through the Active setter so that the
        /// visibility handler runs on each change.
        /// </summary>
        bool active;

        /// <summary>
        /// Command fields stay null until their property is first read, then hold the one
        /// RelayCommand reused for later reads.
        /// </summary>
        ICommand tileInfoOpenCommand;

        ICommand viewMyInfoCommand;
        ICommand viewOtherInfoCommand;
        ICommand advancedTeleportCommand;
        ICommand viewSoPInfoCommand;
        ICommand goToCityCommand;

        /// <summary>
        /// These two are public, so a command assigned from outside is returned by its property
        /// instead of a new one being built.
        /// </summary>
        public ICommand showScoutDialogCommand;
        public ICommand showRallySetupDialogCommand;
        ICommand showAbdicateDialogCommand;
        ICommand showMarchDetailCommand;

        ICommand occupyCommand;

        ICommand setActiveCommand;

        /// <summary>
        /// Setting this raises a change notification but does not recompute Active; the next
        /// SelectedNodeType change compares against the new value.
        /// </summary>
        public DataID MyDataID {
            get { return myDataID; }
            set { SetProperty(ref myDataID, value, "MyDataID"); }
        }

        public bool Active {
            get { return active; }
            // The old value is taken before SetProperty so the visibility handler can tell show,
            // hide and reselect apart.
            set {
                var previousValue = active;
                SetProperty(ref active, value, "Active");
                HandleVisibilityOnActive(previousValue, active);
            }
        }

        // Use this for initialization
        void Start() {
            // Starts hidden because Active is false until a selection event arrives.
            gameObject.SetActive(Active);
            mapSelectionModel = ServiceProvider.Current.GetService<MapSelectionModel>();
            // Subscribed in Start and removed in OnDestroy, so selection events reach this panel
            // for as long as it exists.
            mapSelectionModel.PropertyChanged += SelectionModel_PropertyChanged;
        }

        protected override void OnDestroy() {
            // Without this, the selection model would keep calling the handler of a destroyed
            // panel.
            mapSelectionModel.PropertyChanged -= SelectionModel_PropertyChanged;

            base.OnDestroy();
        }

        void SelectionModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only node type changes matter; other selection changes leave the menu where it is.
            if ("SelectedNodeType" == e.PropertyName) {
                // Active is computed first so the command refresh sees the current selection.
                SetActiveOnSelectedNodeType();
                RefreshCommands();
            }
        }

        /// <summary>
        /// Since the spawner makes one panel per distinct ID, a selection turns on at most the
        /// panel whose ID matches. If the selected type has RadialUI 7, the panel with MyDataID 7
        /// becomes active, and every other panel, or any panel when no type is selected, becomes
        /// inactive.
        /// </summary>
        void SetActiveOnSelectedNodeType() {
            if (null != mapSelectionModel.SelectedNodeType) {
                Active = mapSelectionModel.SelectedNodeType.RadialUI.Equals(MyDataID);
            } else {
                Active = false;
            }
        }

        void RefreshCommands() {
            // Only the scout command has a can-execute check, so it is the only one refreshed.
            ShowScoutDialogCommand.SafeUpdate();
        }

        void HandleVisibilityOnActive(bool previousValue, bool newValue) {
            // Staying true means a new tile of the same type: hide, move, then show again so the
            // menu jumps to the new spot.
            if (!previousValue && !newValue) { return; }
            if (previousValue && newValue) {
                // Reselect path: WillShow and WillHide are skipped, and only DidShow runs after
                // the hide, move and show sequence finishes.
                Hide(true, () => {
                    MoveToSelectionModel();
                    Show(true, () => {
                        DidShow();
                    });
                });
            } else if (newValue) {
                // The move comes before WillShow and Show, so the panel already sits over the new
                // tile when it appears.
                MoveToSelectionModel();
                WillShow();
                Show(true, () => {
                    DidShow();
                });

            } else {
                // WillHide runs before the hide starts, and DidHide runs in the callback after
                // Hide completes.
                WillHide();
                Hide(true, () => {
                    DidHide();
                });
            }
        }

        protected void MoveToSelectionModel() {
            // Throws if there is no selected rect; it is only reached when Active turns true after
            // a node type is selected.
            var rect = mapSelectionModel.CurrentSelection.SelectedMapRect.Value;
            // The rect centre's x and y become world x and z respectively.
            var location = rect.Center.ToVector2();
            var mapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
            var layeredMap = mapModel.LayeredMap;
            var layer = layeredMap.GetLayer(MapLayerType.Terrain);
            var mapObjects = new List<IMapObject>();
            // Only loaded terrain objects in the rect are gathered, so the height comes from what
            // is currently loaded at that spot.
            layer.GetLoadedObjectsInArea(rect, mapObjects);
            var terrainHeight = MapRenderUtils.GetMaxTerrainHeightAtCenter(rect, mapObjects);
            // Placed 2 units above the highest terrain at the centre and shifted 1 unit back on z;
            // for example centre (10, 20) at height 3 gives (10, 5, 19).
            transform.position = new Vector3(location.x, terrainHeight + 2.0f, location.y - 1);
        }

        /// <summary>
        /// Resolved from the service provider on every read; subclasses may override it to supply
        /// another scheduler.
        /// </summary>
        protected virtual ITaskScheduler Scheduler {
            get { return ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>(); }
        }

        #region TileInfoOpenCommand
        public ICommand TileInfoOpenCommand {
            get {
                if (null == tileInfoOpenCommand) {
                    tileInfoOpenCommand = new RelayCommand(
                        arg => {
                            TileInfoOpen();
                        }
                    );
                }
                return tileInfoOpenCommand;
            }
        }

        void TileInfoOpen() {
            // The selection is copied into a new MapSelectionData so the queued dialog keeps this
            // tile even if the selection changes afterwards.
            var tileInfoOptions = new PanelOptions {
                panelType = PanelType.TileInfoDialog,
                ModelInitArg = new MapSelectionData(SelectionData),
            };
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.EnqueuePanel(tileInfoOptions);
            // Every action clears Active so the menu hides once its panel is queued.
            Active = false;
        }
        #endregion

        public ICommand ViewMyInfoCommand {
            get {
                if (null == viewMyInfoCommand) {
                    viewMyInfoCommand = new RelayCommand(
                        arg => {
                            // A null ID makes ViewPlayer open the local player's own profile.
                            ViewPlayer(null);
                        }
                    );
                }
                return viewMyInfoCommand;
            }
        }


        public ICommand ViewOtherInfoCommand {
            get {
                if (null == viewOtherInfoCommand) {
                    viewOtherInfoCommand = new RelayCommand(
                        arg => {
                            // The cast throws if the selected node is not an owned node, so the
                            // button must only show for such nodes.
                            ViewPlayer(((IOwnedMapNode)ServiceProvider.Current.GetRequiredService<MapSelectionModel>().SelectedMapNode).Owner);
                        }
                    );
                }
                return viewOtherInfoCommand;
            }
        }

        public ICommand AdvancedTeleportCommand {
            get {
                if (null == advancedTeleportCommand) {
                    advancedTeleportCommand = new RelayCommand(
                        arg => {
                            var advancedTeleportModel = ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>();
                            // Entering teleport mode and hiding the menu happen together, leaving
                            // the map free for the teleport choice.
                            advancedTeleportModel.AdvancedTeleportModeActive = true;
                            Active = false;
                        }
                    );
                }
                return advancedTeleportCommand;
            }
        }

        /// <summary>
        /// Converts a typed game error into a generic notification error and hands it to that
        /// error's own handling.
        /// </summary>
        private void HandleError<T>(GameException<T> error) {
            var genericError = error.AsGenericNotificationError();
            genericError.Handle();
        }

        /// <summary>
        /// Returns the live current selection rather than a copy; callers that keep it wrap it in a
        /// new MapSelectionData.
        /// </summary>
        protected MapSelectionData SelectionData {
            get {
                return mapSelectionModel.CurrentSelection;
            }
        }

        void ViewPlayer(Guid? guid) {
            var panelStack = ServiceProvider.Current.GetService<PanelViewService>().PanelViewStack;
            var playerModel = ServiceProvider.Current.GetService<PlayerModel>();
            var playerParams = new PanelOptions { panelType = PanelType.PlayerProfile };
            // A null ID or the player's own ID both open the player's own profile with the local
            // player as data context.
            if (guid.HasValue && guid.Value != playerModel.MyPlayer.PlayerId) {
                // For another player no DataContext is set here; the profile's data comes from the
                // deferred player selection passed with the push.
                panelStack.PushPanelDeferred(playerParams, playerModel.SelectPlayerDeferred(guid.Value));
            } else {
                playerParams.DataContext = playerModel.MyPlayer;
                // The own-profile branch sets the local player as DataContext and still selects
                // the player by their own ID.
                panelStack.PushPanelDeferred(playerParams, playerModel.SelectPlayerDeferred(playerModel.MyPlayer.PlayerId));
            }
            Active = false;
        }

        #region ViewSoPInfoCommand
        public ICommand ViewSoPInfoCommand {
            get {
                if (null == viewSoPInfoCommand) {
                    viewSoPInfoCommand = new RelayCommand(
                        arg => {
                            ViewSoPInfo();
                        }
                    );
                }
                return viewSoPInfoCommand;
            }
        }

        void ViewSoPInfo() {
            PanelOptions sopOptions = new PanelOptions();
            sopOptions.panelType = PanelType.SeatOfPowerInfo;
            // The selected node's TypeID is the key into SeatOfPowerTable, and the row found there
            // becomes the info panel's init argument.
            var nodeType = mapSelectionModel.SelectedMapNode.TypeID;
            var metadata = StaticDataProvider.Get<SeatOfPowerTable>().Get(nodeType);
            sopOptions.ModelInitArg = metadata;
            var panelStack = ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack;
            // Pushed onto the panel stack, unlike the dialogs that go into the queue.
            panelStack.PushPanelDeferred(sopOptions);
            Active = false;
        }
        #endregion

        #region GoToCityCommand
        public ICommand GoToCityCommand {
            get {
                if (null == goToCityCommand) {
                    goToCityCommand = new RelayCommand(
                        arg => {
                            GoToCity();
                        }
                    );
                }
                return goToCityCommand;
            }
        }
        #endregion

        #region ShowScoutDialogCommand
        public ICommand ShowScoutDialogCommand {
            get {
                if (null == showScoutDialogCommand) {
                    // The second lambda is the can-execute check, evaluated again whenever
                    // RefreshCommands updates this command.
                    showScoutDialogCommand = new RelayCommand(
                        arg => {
                            ShowScoutDialog();
                        },
                        arg => {
                            return ShouldShowScoutDialog();
                        }
                    );
                }
                return showScoutDialogCommand;
            }
        }
        #endregion

        #region ShowRallySetupDialogCommand
        public ICommand ShowRallySetupDialogCommand {
            get {
                if (null == showRallySetupDialogCommand) {
                    showRallySetupDialogCommand = new RelayCommand(
                        arg => {
                            ShowRallySetupDialog();
                        }
                    );
                }
                return showRallySetupDialogCommand;
            }
        }
        #endregion

        #region ShowAbdicateDialogCommand
        public ICommand ShowAbdicateDialogCommand {
            get {
                if (null == showAbdicateDialogCommand) {
                    showAbdicateDialogCommand = new RelayCommand(
                        arg => {
                            ShowAbdicateDialog();
                        }
                    );
                }
                return showAbdicateDialogCommand;
            }
        }
        #endregion

        #region ShowMarchDetailCommand
        public ICommand ShowMarchDetailCommand {
            get {
                if (null == showMarchDetailCommand) {
                    showMarchDetailCommand = new RelayCommand(
                        arg => {
                            ShowMarchDetail();
                        }
                    );
                }
                return showMarchDetailCommand;
            }
        }
        #endregion

        /// <summary>
        /// The local mapSelectionModel is resolved from the service provider here instead of using
        /// the field.
        /// </summary>
        void ShowScoutDialog() {
            var metadataCache = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();
            var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
            // The cast assumes an owned node; ShouldShowScoutDialog returns false for any other
            // node, which disables this command.
            var selectedOwner = ((IOwnedMapNode)mapSelectionModel.SelectedMapNode).Owner;

            PlayerMetadata owningPlayerMetadata = null;
            if (!metadataCache.TryGetOwnerMetadata(selectedOwner, out owningPlayerMetadata)) {
                // A missing owner entry throws instead of opening a dialog with no data.
                throw new KeyNotFoundException(string.Format("Error: No metadata found for player: {0}", selectedOwner));
            }
            var options = new PanelOptions {
                panelType = PanelType.ScoutConfirm, ModelInitArg = owningPlayerMetadata,
            };
            PanelViewService.Current.PanelViewQueue.EnqueuePanel(options);
            Active = false;
        }

        void ShowMarchDetail() {
            MarchResponseObject marchResponse = null;
            // Only the local player's active marches are searched, in the order the cache lists
            // them.
            foreach (var march in MyMarchesCache.Current.MyActiveMarches) {
                // The first active march whose destination equals the selection is shown; when
                // none matches, the error is logged and the menu stays open.
                if (march.destination == SelectionData.SelectedMapRect) {
                    marchResponse = march;
                    break;
                }
            }

            if (marchResponse == null) {
                Logger.Error("Failed to find a march with destination of selected map rect");
                return;
            }

            var options = new PanelOptions {
                panelType = PanelType.MarchHUDDialog,
                ModelInitArg = marchResponse,
            };
            PanelViewService.Current.PanelViewQueue.EnqueuePanel(options);
            Active = false;
        }

        void ShowRallySetupDialog() {
            var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
            var options = new PanelOptions {
                panelType = PanelType.RallySetupDialog,
                ModelInitArg = mapSelectionModel.CurrentSelection
            };
            PanelViewService.Current.PanelViewQueue.EnqueuePanel(options);
            Active = false;
        }

        bool ShouldShowScoutDialog() {
            // GetOrCreate returns an entry even if the building is absent. A level of 1 or less
            // returns false, while level 2 passes this check.
            BuildingModelEntry watchTower = BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(ReservedDataID.WatchTower);
            // Scouting needs a watch tower above level 1.
            if (watchTower.Level <= 1) {
                return false;
            }
            // A feature flag for the current environment must also be on before scouting is
            // offered.
            if (!RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment("ripcord_ScoutSoPRadialButton")) {
                return false;
            }
            var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
            var ownedNode = mapSelectionModel.SelectedMapNode as IOwnedMapNode;
            // No scouting of unowned nodes, of nodes with an empty owner, or of nodes whose
            // allegiance ID equals the player's allegiance leader ID.
            if (ownedNode == null
                || AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID == ownedNode.AllegianceId
                || ownedNode.Owner == Guid.Empty) {
                return false;
            }
            var nodeType = mapSelectionModel.SelectedMapNode.TypeID;
            // The node's TypeID is cast to long to serve as the SeatOfPowerTable key.
            SeatOfPowerMetadata metadata = StaticDataProvider.Get<SeatOfPowerTable>().Get((long)nodeType);
            // A missing seat entry counts as allowed; only an entry with Enabled false blocks it.
            if (metadata != null && !metadata.Enabled) {
                return false;
            }
            return true;
        }

        void ShowAbdicateDialog() {
            var nodeType = ServiceProvider.Current.GetRequiredService<MapSelectionModel>().SelectedMapNode.TypeID;
            // The seats-of-power entry for this node type is fetched or created, so the dialog
            // always gets an entry object.
            var entry = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>().GetOrCreateEntry(nodeType);
            // The parameters travel as DataContext, pairing the model entry with a copy of the
            // current selection.
            var options = new PanelOptions {
                panelType = PanelType.AbdicateSeatOfPower,
                DataContext = new AbdicateDialogView.AbidcateParameters {
                    ModelEntry = entry,
                    SelectionData = new MapSelectionData(SelectionData),
                }
            };
            PanelViewService.Current.PanelViewQueue.EnqueuePanel(options);
            Active = false;
        }

        void GoToCity() {
            // Hidden before the scene change starts.
            Active = false;
            // Switches to city mode through the scene transition manager, passing null as its
            // second argument.
            SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.City, null);
        }

        #region OccupyCommand
        public ICommand OccupyCommand {
            get {
                if (null == occupyCommand) {
                    occupyCommand = new RelayCommand(
                        arg => {
                            Occupy();
                        }
                    );
                }
                return occupyCommand;
            }
        }

        void Occupy() {
            // Occupying opens the army builder and nothing else.
            ShowArmyBuilder();
        }

        void ShowArmyBuilder() {
            // A camp march request goes in with a copy of the selection, so later selection
            // changes don't alter the pending march.
            var createPanelParams = new PanelOptions {
                panelType = PanelType.ArmyBuilder,
                ModelInitArg = new ArmyBuilderPanelView.ArmyBuilderInitializationData(
                new CreateMarchRequest("camp", null, null, null, 0L), 
                new MapSelectionData(SelectionData))
            };
            var panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
            // The army builder is pushed onto the stack instead of being queued.
            panelService.PanelViewStack.PushPanelDeferred(createPanelParams);
            Active = false;
        }
        #endregion

        #region SetActiveCommand
        public ICommand SetActiveCommand {
            get {
                if (null == setActiveCommand) {
                    // Lets a bound control set Active directly, showing or hiding the menu through
                    // the same setter the commands use.
                    setActiveCommand = new RelayCommand(
                        active => {
                            // The parameter must be a boxed bool, or the cast throws.
                            Active = (bool)active;
                        }
                    );
                }
                return setActiveCommand;
            }
        }
        #endregion

        /// <summary>
        /// Always false, a boxed bool that fits the parameter type SetActiveCommand casts to.
        /// </summary>
        public bool DeactivateParam {
            get {
                return false;
            }
        }
    }
}
