/*
 * View model for one seat of power in a tile info dialog. The constructor looks up the seat's
 * static metadata, gets or creates its live model entry, and moves the seat to the front of the
 * model's request list. The open command pushes the seat info panel, empties the panel queue and
 * clears the map selection.
 */
using UnityEngine;
using GameShared;
using BM = GameClient.BuildingModel;
using GameClient;
using GameClient.SeatsOfPower;
using Turbine.ComponentModel;
using Turbine;

public class TileInfoDialogEntryManager : NotificationObject
{
    private SeatOfPowerMetadata seatData;
    private SeatsOfPowerModelEntry modelEntry;

	#region Properties
	public SeatOfPowerMetadata SeatData
	{
		get { return seatData; }
		set { SetProperty(ref seatData, value); }
	}

    public SeatsOfPowerModelEntry ModelEntry
    {
        get { return modelEntry; }
        set { SetProperty(ref modelEntry, value); }
    }
    #endregion

    #region Constructors
    public TileInfoDialogEntryManager(DataID did)
    {
        SeatData = StaticDataProvider.Get<SeatOfPowerTable>().Get(did);
        ModelEntry = SeatsOfPowerModel.Current.GetOrCreateEntry(did);
        // Every construction moves its seat to the front, so when a list is built the seat
        // constructed last ends up first.
        SeatsOfPowerModel.Current.InsertSeatAtFrontOfRequestList(did);
    }
    #endregion

    #region Open Seat UI Command
    private ICommand openSeatUICommand;
    public ICommand OpenSeatUICommand
    {
        get
        {
            if (openSeatUICommand == null)
            {
                openSeatUICommand = new RelayCommand
                ((arg) =>
                {
                    OpenSeatUI();
                }
                );
            }
            return openSeatUICommand;
        }
    }

    private void OpenSeatUI()
    {
        PanelOptions panelOptions = new PanelOptions();
        panelOptions.panelType = PanelType.SeatOfPowerInfo;
        panelOptions.ModelInitArg = SeatData;
        // The seat panel goes onto the panel stack, while the queue is emptied separately. The map
        // selection is dropped last.
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(panelOptions);
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.ClearPanels();
        ServiceProvider.Current.GetRequiredService<GameClient.Map.MapSelectionModel>().ClearSelection();
    }
    #endregion
}
