/*
 * Panel that runs a liege search through the registered LiegeFinderService when it starts, and
 * offers the same search as a refresh command.
 */
using GameClient;
using GameClient.Allegiance;
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine.UI;
using UnityEngine;
using Turbine.Threading.Deferrable;
using Turbine;

public class LiegeFinderPanelView : PanelView
{
    public LiegeFinderPanelView()
        : base()
    {
    }

    ICommand refreshLiegeSearchCommand;
    public ICommand RefreshLiegeSearchCommand
    {
        get
        {
            if (this.refreshLiegeSearchCommand == null)
            {
                this.refreshLiegeSearchCommand = new PromiseCommand((arg) => { return this.RefreshLiegeSearch(); });
            }

            return this.refreshLiegeSearchCommand;
        }
    }

    IPromise RefreshLiegeSearch()
    {
        return ServiceProvider.Current.GetRequiredService<LiegeFinderService>().SearchForLiegeDeferred();
    }

    void Start()
    {
        // Unity calls Start once, so the search runs on first display; the getter builds the
        // command lazily.
        this.RefreshLiegeSearchCommand.Execute(null);
    }
}
