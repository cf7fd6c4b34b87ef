/*
 * Turns a selected building into a yes/no flag for a button. Assigning SelectedBuilding looks the
 * building up in the static BuildingTable and publishes, through BuildingAllowsAction, whether the
 * configured action is valid for it. The table is fetched on the first assignment that reaches it
 * and cached in bt. When BlockedByUpgrading is set, a building with a production model is reported
 * as not allowing the action, and the table is not consulted.
 */
using Turbine.Unity;
using Turbine.Resources.Json;
using UnityEngine;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Resources;
using GameShared;
using Turbine.Bindings;
using GameClient;

public class ActionButtonBox : Turbine.Unity.NotificationMonoBehaviour
{
    [SerializeField]
    private bool BlockedByUpgrading;
    
    public BuildingActionType action;
    
    BuildingTable bt;
    
    private bool buildingAllowsAction;
    
    public BuildingModelEntry SelectedBuilding
    {
        get
        {
            // Reading always logs a debug message and yields null; only the setter does work.
            Turbine.Logging.LogManager.GetLogger<ActionButtonBox>()
                .Debug("Binding attempting to access data that doens't exist on {0}.", this.gameObject.name);
            
            return null;
        }
        set
        {
            // A null building or one with an invalid ID leaves the flag at its previous value.
            if( value == null || DataID.Invalid == value.BuildingDID )
                return;
            
            var did = value.BuildingDID;
            
            if( BlockedByUpgrading &&
               value.ProductionModel != null )
            {
                this.BuildingAllowsAction = false;
                return;
            }
            
            if( bt == null )
            {
                bt = StaticDataProvider.Get<BuildingTable>();
            }
            
            this.BuildingAllowsAction = bt.Get(did).GetIsActionValidForBuilding(action);
        }
    }
    
    public bool BuildingAllowsAction
    {
        get
        {
            return buildingAllowsAction;
        }
        set
        {
            SetProperty(ref buildingAllowsAction, value);
        }
    }
    
    protected virtual bool ActionInProgress(BuildingModelEntry value)
    {
        return false;
    }
}
