using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    /// <summary>
    /// Panels shown on top of each other: the top one is showing, popping it shows the one below.
    /// </summary>
    public interface IPanelViewStack
    {
        PanelType CurrentPanelType { get; }

        PanelView CurrentPanelView { get; }

        ICommand PushPanelCommand { get; }

        IPromise<PanelView> PushPanelDeferred(PanelOptions panelOptions);

        ICommand PopPanelCommand { get; }

        void PopPanel();

        ICommand ClearPanelsCommand { get; }

        void ClearPanels();
    }
}
