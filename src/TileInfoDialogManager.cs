/*
 * Panel model for the dialog shown when a map tile is selected. Initialize takes a
 * MapSelectionData and ignores it when it has no coordinate or repeats the current one. Otherwise
 * it asks the seat of power service for that tile's world map info. The reply is handled through
 * the Unity scheduler and rebuilds Entries as seat entries sorted by descending star count. The
 * close command empties the panel queue.
 */
using Turbine;
using Turbine.Unity;
using GameShared;
using GameClient;
using SeatOfPowerServiceClient;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;
using GameClient.Map;
using GameShared.Map;
using Turbine.Logging;

public class TileInfoDialogManager : NotificationMonoBehaviour, IInitializable
{
    #region Close Dialog Command
    private ICommand closeDialogCommand;
    private MapSelectionData selectionData;

    public ICommand CloseDialogCommand
    {
        get
        {
            if (closeDialogCommand == null)
            {
                closeDialogCommand = new RelayCommand
                ((arg) =>
                {
                    CloseDialog();
                }
                );
            }
            return closeDialogCommand;
        }
    }


    private void CloseDialog()
    {
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.ClearPanels();
    }
    #endregion

    private NotifyList<TileInfoDialogEntryManager> entries = new NotifyList<TileInfoDialogEntryManager>();

    #region Properties
    public NotifyList<TileInfoDialogEntryManager> Entries
    {
        get { return entries; }
        set { SetProperty(ref entries, value); }
    }

    public MapSelectionData SelectionData
    {
        get { return selectionData; }
        set { SetProperty(ref selectionData, value); }
    }
    #endregion

    public void Initialize(object arg, object panelType)
    {
        MapSelectionData selection = (MapSelectionData)arg;
        MapCoord? coord = selection.SelectedMapCoord;

        // && binds tighter than ||, so this returns when there is no coordinate, or when a
        // selection already exists with the same coordinate. Selecting the same tile twice
        // therefore sends only one request.
        if (coord == null || selectionData != null && coord == selectionData.SelectedMapCoord)
        {
            return;
        }

        SelectionData = selection;

        var service = ServiceProvider.Current.GetRequiredService<SeatOfPowerService>();
        var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
        // The coordinates are truncated to int, so 3.7 becomes 3. The continuation runs through
        // the Unity scheduler, so the list is changed through that scheduler.
        service.GetWorldMapInfoDeferred((int)coord.Value.x, (int)coord.Value.y).Then(scheduler, (response) =>
        {
            // The list is cleared only when a response arrives, so the previous tile's entries
            // stay visible until then. If several requests are pending, the last response to
            // arrive decides the list.
            Entries.Clear();
            for (int i = 0; i < response.SeatsOfPower.Count; i++)
            {
                // Building each entry also moves that seat to the front of the seat model's
                // request list.
                var entry = new TileInfoDialogEntryManager(response.SeatsOfPower[i]);

                bool added = false;
                // This is an insertion sort: a new entry goes before the first existing entry with
                // fewer stars. Ties go after existing equal entries, so star counts 3, 5, 3 give
                // 5, then the first 3, then the second 3.
                for (int s = 0; s < Entries.Count; s++)
                {
                    if (entry.SeatData.StarCountActual > Entries[s].SeatData.StarCountActual)
                    {
                        added = true;
                        Entries.Insert(s, entry);
                        break;
                    }
                }

                if (!added)
                {
                    Entries.Add(entry);
                }
            }
        });
    }
}
