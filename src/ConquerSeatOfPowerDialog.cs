/*
 * Lets the player send a march to a selected seat of power, either to occupy it or to attack it.
 * Initialize receives a march request and map selection data. Storing the selection sets the
 * selected node, which loads the seat's model entry and its static metadata. The conquer command
 * is enabled only when metadata exists and the follower count meets the seat's required size. The
 * attack command is enabled only when the seat entry's shield should not be active. Running either
 * command tags the request with a march type, submits it, clears the panel stack and closes the
 * dialog.
 */
using GameClient;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine.UI;

/// <summary>
/// This dialog requires a Initialize function to be called on it.
/// </summary>
public class ConquerSeatOfPowerDialog : NotificationMonoBehaviour, GameShared.IInitializable
{
    MarchServiceClient.CreateMarchRequest marchRequest;
    GameShared.Map.IMapObject selectedMapNode;

    GameClient.Map.MapSelectionData selectionData;

    public GameShared.Map.IMapObject SelectedMapNode
    {
        get { return selectedMapNode; }
        set
        {
            // SetProperty stores the node before the null check, so UpdateSeatOfPowerSelection
            // sees the new value; assigning null leaves seatEntry and SeatMetadata as they were.
            SetProperty(ref selectedMapNode, value);
            if (SelectedMapNode != null)
            {
                this.UpdateSeatOfPowerSelection(this.selectedMapNode);
            }
        }
    }

    public GameClient.Map.MapSelectionData SelectionData
    {
        get { return selectionData; }
        set
        {
            SetProperty(ref selectionData, value);
            // Copying the selection's node goes through the SelectedMapNode setter, which drives
            // the seat lookup.
            this.SelectedMapNode = this.SelectionData.SelectedMapNode;
        }
    }

    GameShared.SeatOfPowerMetadata seatMetadata;
    public GameShared.SeatOfPowerMetadata SeatMetadata
    {
        get { return seatMetadata; }
        set
        {
            SetProperty(ref seatMetadata, value);
            // CanConquer reads both SeatMetadata and PlayerFollowers, so each of these setters
            // calls SafeUpdate on the conquer command after storing its value.
            this.ConquerCommand.SafeUpdate();
        }
    }

    private int playerFollowers;
    public int PlayerFollowers
    {
        get { return this.playerFollowers; }
        set
        {
            SetProperty(ref this.playerFollowers, value);
            this.ConquerCommand.SafeUpdate();
        }
    }

    GameClient.SeatsOfPower.SeatsOfPowerModelEntry seatEntry;

    private void UpdateSeatOfPowerSelection(GameShared.Map.IMapObject node)
    {
        if (node != null)
        {
            this.seatEntry = GameClient.SeatsOfPower.SeatsOfPowerModel.Current.GetOrCreateEntry(node.TypeID);
            var table = GameShared.StaticDataProvider.Get<GameShared.SeatOfPowerTable>();
            GameShared.SeatOfPowerMetadata metadata;
            // A node whose TypeID has no row in the seat table clears SeatMetadata, which disables
            // conquering.
            if (table.TryGet(node.TypeID, out metadata))
            {
                this.SeatMetadata = metadata;
            }
            else
            {
                this.SeatMetadata = null;
            }
        }
        else
        {
            this.SeatMetadata = null;
        }
    }

    ICommand conquerCommand;
    public ICommand ConquerCommand
    {
        get
        {
            if (this.conquerCommand == null)
            {
                this.conquerCommand = new RelayCommand(
                    (object arg) =>
                    {
                        CreateMarchOfType("sop-occupy");
                    },
                    (object arg) =>
                    {
                        return CanConquer();
                    });
            }
            return this.conquerCommand;
        }
    }

    ICommand attackCommand;
    public ICommand AttackCommand
    {
        get
        {
            if (this.attackCommand == null)
            {
                this.attackCommand = new RelayCommand(
                    (object arg) =>
                    {
                        CreateMarchOfType("sop-attack");
                    },
                    (object arg) =>
                    {
                        return CanAttack();
                    }
                    );
            }
            return this.attackCommand;
        }
    }

    ICommand cancelCommand;
    public ICommand CancelCommand
    {
        get
        {
            if (this.cancelCommand == null)
            {
                this.cancelCommand = new RelayCommand(
                    (object arg) =>
                    {
                        CloseDialog();
                    });
            }
            return this.cancelCommand;
        }
    }

    /// <summary>
    /// Example: with RequiredAllegianceSize 50, 50 followers allows conquering and 49 does not;
    /// null metadata returns false.
    /// </summary>
    private bool CanConquer()
    {
        if (this.seatMetadata != null && this.playerFollowers >= this.seatMetadata.RequiredAllegianceSize)
        {
            return true;
        }
        return false;
    }

    private bool CanAttack()
    {
        return !this.seatEntry.ShieldShouldBeActive;
    }

    private void CreateMarchOfType(string marchType)
    {
        // The march type is written into the stored request just before it is submitted, so
        // Initialize must have run first.
        this.marchRequest.marchType = marchType;
        CreateMarchUtils.Instance.CreateMarchOrRally(marchRequest, this.SelectionData);
        // After submitting, the whole panel stack is cleared and then the queued dialog itself is
        // closed.
        ClearStack();
        CloseDialog();
    }

    private void ClearStack()
    {
        ServiceProvider.Current.GetService<PanelViewService>().PanelViewStack.ClearPanels();
    }

    private void CloseDialog()
    {
        ServiceProvider.Current.GetService<PanelViewService>().PanelViewQueue.ClosePanel();
    }

    /// <summary>
    /// Initialize this dialog with the right info
    /// </summary>
    public void Initialize(object arg, object panelType)
    {
        // arg must be an ArmyBuilderInitializationData or the cast throws; panelType is not used.
        var initArg = (ArmyBuilderPanelView.ArmyBuilderInitializationData)arg;
        this.marchRequest = initArg.MarchRequest;
        this.SelectionData = initArg.SelectionData;
    }
}
