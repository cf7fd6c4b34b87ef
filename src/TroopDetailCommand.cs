using GameClient;
using GameShared;
using Turbine;
using UnityEngine;

public class TroopDetailCommand : PanelCommand
{
    /// <summary>
    /// The troop data id that can be targeted for a remove dialog
    /// </summary>
    private DataID targetTroop;

    /// <summary>
    /// Gets or sets the target troop.
    /// </summary>
    /// <value>The target troop.</value>
    public DataID TargetTroop
    {
        get
        {
            return this.targetTroop;
        }

        set
        {
            // The panel data and command parameter are reset only when the id actually changes.
            if (this.SetProperty(ref this.targetTroop, value, nameof(this.TargetTroop)))
            {
                this.panelOptions.DataContext = this.TargetTroop;
                this.ResetCommandParameter();
            }
        }
    }
}
