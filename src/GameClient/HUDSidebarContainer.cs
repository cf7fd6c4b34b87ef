using Turbine.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// Base viewmodel for HUD Sidebar Containers that have titles and an expand / contract for a container
    /// </summary>
    public abstract class HUDSidebarContainer : Turbine.ComponentModel.NotificationObject
    {
        protected HUDSidebarManager hudSidebarManager;
        /// <summary>
        /// Each subclass returns the tab it represents; toggling passes this value to the manager,
        /// so it must match the Tab of one entry in the manager's visualizer list.
        /// </summary>
        protected abstract HUDSidebarManager.TabOpenType TabType { get; }

        public HUDSidebarContainer(HUDSidebarManager sidebarManager)
        {
            this.hudSidebarManager = sidebarManager;
        }

        string title;
        public string Title
        {
            get { return this.title; }
            set { this.SetProperty(ref this.title, value); }
        }

        ICommand toggleContainerCommand;
        public ICommand ToggleContainerCommand
        {
            get { return this.toggleContainerCommand ?? (this.toggleContainerCommand = new RelayCommand(arg => ToggleContainer())); }
        }

        /// <summary>
        /// Calls to HUDSidebarManager to open / close this container (or switch other containers)
        /// </summary>
        private void ToggleContainer()
        {
            hudSidebarManager.ToggleOrSwitchContainer(TabType);
        }

        /// <summary>
        /// Swallows any exception from subclass cleanup so that the manager's own teardown keeps
        /// going.
        /// </summary>
        public void OnDestroy()
        {
            try { OnDestroyInternal(); }
            catch { }
        }

        protected virtual void OnDestroyInternal() { }
    }
}
