using Turbine.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// Panels shown one after another: each waits until the one before it is closed.
    /// </summary>
    public interface IPanelViewQueue
    {
        bool IsQueueRunning { get; }

        PanelType CurrentPanelType { get; }

        ICommand EnqueuePanelCommand { get; }

        void EnqueuePanel(PanelOptions panelOptions);

        ICommand ClosePanelCommand { get; }

        void ClosePanel();
    }
}
