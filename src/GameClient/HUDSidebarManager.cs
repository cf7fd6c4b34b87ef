using System;
using System.Collections.Generic;
using Assets.Scripts.Services.City;
using Turbine.ComponentModel;
using Turbine.Logging;
using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// Manages rendering and opening/closing of the container holding the collection of HUD status tabs
    /// </summary>
    public class HUDSidebarManager : Turbine.Unity.NotificationMonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null before the sidebar wakes and after
        /// it is destroyed.
        /// </summary>
        public static HUDSidebarManager Current;

        [Serializable]
        public class HUDStatusTabVisualizers
        {
            public HUDSidebarManager.TabOpenType Tab;
            public GameObject Container;
            public AbstractTween Icon;
            public AbstractTween Arrow;
            
            public HUDStatusTabVisualizers() { }

            public void Validate(Turbine.Logging.ILogger log)
            {
                if (Icon == null)
                {
                    log.Warn("HUDTimerTabVisualizer for tab {0} is missing Icon", Tab);
                }

                if (Arrow == null)
                {
                    log.Warn("HUDTimerTabVisualizer for tab {0} is missing Arrow", Tab);
                }

                if (Container == null)
                {
                    log.Warn("HUDTimerTabVisualizer for tab {0} is missing Container", Tab);
                }
            }

            /// <summary>
            /// Icon and Arrow are used without null checks; Validate only logs a missing one, so a
            /// tab with an unset tween throws here.
            /// </summary>
            public void Close()
            {
                Icon.PlayReverse();
                Arrow.Play();
            }

            /// <summary>
            /// Plays the close tweens and then forces them to their end, so the icons settle in the
            /// closed pose within one call.
            /// </summary>
            public void CloseInstant()
            {
                Close();
                Icon.ForceComplete();
                Arrow.ForceComplete();
            }

            public void CloseAndHide()
            {
                this.CloseInstant();
                this.Container.SetActive(false);
            }

            public void Open()
            {
                Icon.Play();
                Arrow.PlayReverse();
                Container.SetActive(true);
            }
        }

        #region Editor Fields

        [SerializeField]
        private List<HUDStatusTabVisualizers> hudTimerTabVisualizers;

        [SerializeField]
        private Transform cityTimerContainer;

        [SerializeField]
        private Transform trainingTimerContainer;

        #endregion

        #region Properties

        private Turbine.Logging.ILogger log { get; set; }

        MarchHUDSidebarContainer marchStatus;
        public MarchHUDSidebarContainer MarchStatus
        {
            get { return this.marchStatus; }
            set { this.SetProperty(ref this.marchStatus, value); }
        }

        CityHUDSidebarContainer cityStatus;
        public CityHUDSidebarContainer CityStatus
        {
            get { return this.cityStatus; }
            set { this.SetProperty(ref this.cityStatus, value); }
        }

        SoPHUDSidebarContainer soPStatus;
        public SoPHUDSidebarContainer SoPStatus
        {
            get { return this.soPStatus; }
            set { this.SetProperty(ref this.soPStatus, value); }
        }

        ReinforcementHUDSidebarContainer reinforcementStatus;
        public ReinforcementHUDSidebarContainer ReinforcementStatus
        {
            get { return this.reinforcementStatus; }
            set { this.SetProperty(ref this.reinforcementStatus, value); }
        }

        TrainingHUDSidebarContainer trainingStatus;
        public TrainingHUDSidebarContainer TrainingStatus
        {
            get { return this.trainingStatus; }
            set { this.SetProperty(ref this.trainingStatus, value); }
        }

        private AbstractTween toggleTweenContainer;

        /// <summary>
        /// Kept as 0 or 1 rather than a float because it only toggles the tabs canvas group between
        /// hidden and shown.
        /// </summary>
        int tabsCanvasAlpha = 1;
        /// <summary>
        /// On/off for visibility of the tabs canvas group
        /// </summary>
        public int TabsCanvasAlpha
        {
            get { return this.tabsCanvasAlpha; }
            set { this.SetProperty(ref this.tabsCanvasAlpha, value); }
        }
        
        /// <summary>
        /// True from Awake until the first full close, which hides every tab container once and
        /// then clears the flag.
        /// </summary>
        private bool initialOpen;
        private TabOpenType previousContainer;
        private TabOpenType openContainer;
        public TabOpenType OpenContainer
        {
            get { return openContainer; }
            // Order matters here: previousContainer is captured before the field changes, and the
            // old tab is closed before the new one opens. The close and hide handlers read
            // previousContainer after the change.
            private set
            {
                // Reserve state of previous container so we can play the toggle
                this.previousContainer = this.OpenContainer;

                // Close the previous open container
                if (OpenContainer != TabOpenType.None)
                {
                    this.GetHUDStatusTabVisualizersForTab(OpenContainer).Close();
                }
                // Else we are closing everything
                else
                {
                    // Hide all available containers except the initial one, since we will use its open for the startup transition of this element
                    if (initialOpen)
                    {
                        foreach (var tabVizualizer in this.hudTimerTabVisualizers)
                        {
                            tabVizualizer.Container.SetActive(false);
                        }
                        this.initialOpen = false;
                    }
                    // Close the exterior container
                    ContainerPlay();
                }
                // The change is raised under the name "ContainerOpen", not "OpenContainer", so
                // bindings must use that name.
                this.SetProperty(ref openContainer, value, "ContainerOpen");

                // Open the newly opened container
                if (OpenContainer != TabOpenType.None)
                {
                    this.GetHUDStatusTabVisualizersForTab(OpenContainer).Open();

                    // Hide the previous container if we didn't close all
                    if (this.previousContainer != TabOpenType.None)
                    {
                        this.GetHUDStatusTabVisualizersForTab(this.previousContainer).Container.SetActive(false);
                    }
                }
                else
                {
                    ContainerPlayReverse();
                }
            }
        }

        public enum TabOpenType
        {
            None,
            City,
            Marches,
            Sops,
            Reinforcements,
            Training,
        }
        #endregion

        #region Initialization

        void Awake()
        {
            HUDSidebarManager.Current = this;

            this.log = Turbine.Logging.ILogManagerExtensions.GetLogger<HUDSidebarManager>(LogManager.Current);
            // The exterior toggle tween must be on this same GameObject; the OnPlay and OnComplete
            // subscriptions below do not check for null.
            toggleTweenContainer = GetComponent<AbstractTween>();

            // Validate HUD containers
            foreach (var tabVizualizer in this.hudTimerTabVisualizers)
            {
                tabVizualizer.Validate(this.log);
            }

            // Set before the containers and listeners are created, so the first open from None
            // runs the one-time hide.
            this.initialOpen = true;

            // Create HUD Sidebar Containers
            this.MarchStatus = new MarchHUDSidebarContainer(this);
            this.CityStatus = new CityHUDSidebarContainer(this, this.cityTimerContainer);
            this.SoPStatus = new SoPHUDSidebarContainer(this);
            this.ReinforcementStatus = new ReinforcementHUDSidebarContainer(this);
            this.TrainingStatus = new TrainingHUDSidebarContainer(this, this.trainingTimerContainer);

            // Listen to events that will force a closing of sidebar
            GameModeManager.Current.GameModeTransitionStart += GameModeTransitionStart_InstantMinimize;
            Turbine.ServiceProviderExtensions.GetRequiredService<BuildingSelectionService>(Turbine.ServiceProvider.Current).SelectionChanged += MinimizeOnBuildingSelect;
            Turbine.ServiceProviderExtensions.GetRequiredService<Map.MapSelectionModel>(Turbine.ServiceProvider.Current).SelectionChanged += MinimizeOnMapSelect;
            
            // Initialize our tab canvas group alpha state to inactive
            TabsCanvasAlpha = 0;
            this.toggleTweenContainer.OnPlay += ToggleTweenContainer_OnPlay;
            this.toggleTweenContainer.OnComplete += ToggleTweenContainer_OnComplete;
            
        }

        private void OnEnable()
        {
            // When our prefab is destroyed and recreated, we should close all our icons 
            // so they are correct by default.
            foreach (HUDSidebarManager.HUDStatusTabVisualizers tabVizualizer in this.hudTimerTabVisualizers)
            {
                tabVizualizer.CloseInstant();
            }
        }

        void ToggleTweenContainer_OnPlay()
        {
            TabsCanvasAlpha = 1;
        }

        /// <summary>
        /// End for default tween states without an open container.
        /// </summary>
        void ToggleTweenContainer_OnComplete()
        {
            if (this.OpenContainer == TabOpenType.None)
            {
                TabsCanvasAlpha = 0;

                // Hide the previous container if we didn't close all
                if (this.previousContainer != TabOpenType.None)
                {
                    this.GetHUDStatusTabVisualizersForTab(this.previousContainer).Container.SetActive(false);
                }
            }
                
        }

        protected override void OnDestroy()
        {
            HUDSidebarManager.Current = null;

            // SoP and reinforcement containers get no OnDestroy call here.
            this.CityStatus.OnDestroy();
            this.MarchStatus.OnDestroy();
            this.TrainingStatus.OnDestroy();

            // When game is shutting down, this could crash in some circumstances
            try
            {
                GameModeManager.Current.GameModeTransitionStart -= GameModeTransitionStart_InstantMinimize;
                Turbine.ServiceProviderExtensions.GetRequiredService<BuildingSelectionService>(Turbine.ServiceProvider.Current).SelectionChanged -= MinimizeOnBuildingSelect;
                Turbine.ServiceProviderExtensions.GetRequiredService<Map.MapSelectionModel>(Turbine.ServiceProvider.Current).SelectionChanged -= MinimizeOnMapSelect;
            }
            catch { }
        }
        #endregion
        
        #region Open/Close Status
        /// <summary>
        /// Selecting the open tab closes everything; selecting any other tab switches to it, or
        /// opens it if nothing is open.
        /// </summary>
        public void ToggleOrSwitchContainer(TabOpenType container)
        {
            // Closing
            if (container == this.OpenContainer)
            {
                this.OpenContainer = TabOpenType.None;
            }
            // Switching
            else
            {
                this.OpenContainer = container;
            }
        }

        /// <summary>
        /// Unlike toggling, choosing the tab that is already open leaves it open.
        /// </summary>
        public void OpenContainerNoToggle(TabOpenType container)
        {
            // If this is a the already open container, do nothing
            if (container == this.OpenContainer)
                return;

            // Open the new contaienr
            this.OpenContainer = container;
        }

        private void ContainerPlay()
        {
            if ((this.toggleTweenContainer == null)) 
            {
                return;
            }

            // Make sure nothing is selected on the city before we open the status container
            Turbine.ServiceProviderExtensions.GetRequiredService<BuildingSelectionService>(Turbine.ServiceProvider.Current).SelectedPlatform = null;

            this.toggleTweenContainer.Play ();
        }
        
        private void ContainerPlayReverse()
        {
            if ((this.toggleTweenContainer == null)) 
            {
                return;
            }
                        
            this.toggleTweenContainer.PlayReverse ();

            // Show the last container when we we are closing
            this.TabsCanvasAlpha = 1; 

            if ((this.previousContainer == TabOpenType.None))
                return;

            var previousVisualizers = this.GetHUDStatusTabVisualizersForTab(this.previousContainer);

            // GetHUDStatusTabVisualizersForTab returns null for a tab with no entry, so this path
            // warns instead of throwing.
            if (previousVisualizers == null || previousVisualizers.Container == null)
            {
                this.log.Warn("Could not get HUDStatusTabVisualizers for {0}", this.previousContainer);
                return;
            }

            // Show the particular container we are closing
            previousVisualizers.Container.SetActive(true);
        }

        /// <summary>
        /// Force our container closed / minimized without playing tweens
        /// </summary>
        private void GameModeTransitionStart_InstantMinimize(object sender, EventArgs e)
        {
            if (this.OpenContainer == TabOpenType.None)
                return;

            this.GetHUDStatusTabVisualizersForTab(this.OpenContainer).CloseAndHide();
            // Writing the field skips the setter, so no close or open tweens run and no change
            // notification is raised; previousContainer keeps its old value.
            this.openContainer = TabOpenType.None; // Set the property without calling Play()

            ContainerPlayReverse();

            // If the source is from a game mode transitioning to a dialog-based game mode, instantly close the tween
            if (sender != null)
            {
                this.toggleTweenContainer.ForceComplete();
            }
        }

        /// <summary>
        /// Close / minimize our container
        /// </summary>
        public void MinimizeContainer()
        {
            if (this.OpenContainer == TabOpenType.None)
                return;

            this.OpenContainer = TabOpenType.None;
        }

        private void MinimizeOnBuildingSelect(PlatformBase platform)
        {
            var openType = this.OpenContainer;
            switch (openType)
            {
                // Don't minimize if these tabs are open
                case TabOpenType.Training:
                    return;
            }

            this.MinimizeContainer();
        }

        private void MinimizeOnMapSelect()
        {
            this.MinimizeContainer();
        }

        /// <summary>
        /// Returns the first entry whose Tab matches, or null when none does. Callers other than
        /// ContainerPlayReverse use the result without a null check.
        /// </summary>
        private HUDStatusTabVisualizers GetHUDStatusTabVisualizersForTab(TabOpenType tab)
        {
            foreach (var tabVizualizer in this.hudTimerTabVisualizers)
            {
                if (tabVizualizer.Tab == tab)
                    return tabVizualizer;
            }

            return null;
        }

        #endregion
    }
}
