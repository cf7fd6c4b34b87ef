/*
 * View model for one map marker in a selectable list. Selected only changes when UpdateSelected
 * compares this marker's DID with the player's current marker. The select command stores this
 * marker on PlayerModel and pops the top panel.
 */
using Turbine.ComponentModel;
using Turbine;
using GameShared;
using GameClient;

public class MapMarkerEntry : NotificationObject
{
    #region Members
    private MapMarker mapMarkerData;
    private bool selected;
    #endregion

    #region Properties
    public MapMarker MapMarkerData
    {
        get { return mapMarkerData; }
        set { SetProperty(ref mapMarkerData, value); }
    }

    public bool Selected
    {
        get { return selected; }
        set { SetProperty(ref selected, value); }
    }
    #endregion

    public void UpdateSelected()
    {
        // Markers are compared by data ID, not by reference. Both MapMarkerData and the player's
        // current marker must be set before this runs.
        Selected = MapMarkerData.DID == ServiceProvider.Current.GetRequiredService<PlayerModel>().MapMarker.DID;
    }

    #region Select Map Marker Command
    private ICommand selectMapMarkerCommand;
    public ICommand SelectMapMarkerCommand
    {
        get
        {
            // The command is created on first access and reused afterwards.
            if (selectMapMarkerCommand == null)
            {
                selectMapMarkerCommand = new RelayCommand
                ((arg) =>
                {
                    SelectMapMarker();
                }
                );
            }
            return selectMapMarkerCommand;
        }
    }

    private void SelectMapMarker()
    {
        // Choosing the marker that is already selected does nothing, and the panel stays open.
        if (Selected)
        {
            return;
        }

        ServiceProvider.Current.GetRequiredService<PlayerModel>().MapMarker = MapMarkerData;
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PopPanel();
    }
    #endregion
}
