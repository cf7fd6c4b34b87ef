using System;
using GameClient;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Game;
using UnityEngine;
using System.Collections;

/// <summary>
/// This class stores all of the data for a specific Seat of Power. It's primary use is storing
/// the data for a single prefab in the SeatOfPowerPanel. It has a command to go to the location
/// of the map and a method to move the map there.
/// </summary>
public partial class SeatOfPowerEntryManager : NotificationObject, IComparable<SeatOfPowerEntryManager>
{
    /// <summary>
    /// Constructor for an instance of SeatOfPowerEntryManager
    /// </summary>
    /// <param name="soP">The specific SoPMetaData to base this entry on.</param>
    public SeatOfPowerEntryManager(SeatOfPowerMetadata soP)
    {
        this.SoPData = soP;
        // The model entry is shared through GetOrCreateEntry, so the list and detail views for one
        // seat see the same data.
        this.ModelEntry = ServiceProvider.Current.GetRequiredService<GameClient.SeatsOfPower.SeatsOfPowerModel>().GetOrCreateEntry(soP.DID);
    }

    IValueOwner<MapPresenter> presenter;

    GameClient.SeatsOfPower.SeatsOfPowerModelEntry modelEntry;
    public GameClient.SeatsOfPower.SeatsOfPowerModelEntry ModelEntry
    {
        get { return this.modelEntry; }
        set { this.SetProperty(ref this.modelEntry, value); }
    }

    // vars per location
    SeatOfPowerMetadata soPData;
    public SeatOfPowerMetadata SoPData
    {
        get { return this.soPData; }
        set { this.SetProperty(ref this.soPData, value); }
    }

    ICommand openDetailPanelCommand;
    public ICommand OpenDetailPanelCommand
    {
        get
        {
            if (this.openDetailPanelCommand == null)
            {
                this.openDetailPanelCommand = new RelayCommand(
                    (object arg) =>
                    {
                        this.OpenDetailPanel();
                    });
            }
            return this.openDetailPanelCommand;
        }
    }

    private void OpenDetailPanel()
    {
        var options = new PanelOptions();
        options.panelType = PanelType.SeatOfPowerInfo;
        options.ModelInitArg = this.SoPData;
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(options);
    }

    ICommand goToLocationCommand;
    public ICommand GoToLocationCommand
    {
        get
        {
            if (this.goToLocationCommand == null)
            {
                this.goToLocationCommand = new RelayCommand(
                    (object arg) =>
                    {
                        this.GoToLocation();
                    });
            }
            return this.goToLocationCommand;
        }
    }

    /// <summary>
    /// Closes the panels and shows the seat on the battle map: the camera pans there when the
    /// battle map is up, otherwise the area is preloaded and the scene changes to it.
    /// </summary>
    private void GoToLocation()
    {
        GameShared.Map.MapRect seatRect;
        if (!StaticDataProvider.Get<SeatOfPowerTranslatedDataTable>().TryGetRect(this.SoPData.DID.ID, out seatRect))
        {
            return;
        }

        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();

        if (GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
        {
            CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().TranslationControl.MoveTo(seatRect);
        }
        else
        {
            GameShared.Map.MapRect location = new GameShared.Map.MapRect(seatRect.Center.x - 1f, seatRect.Center.y - 1f, 2.0f, 2.0f);
            location.ExpandCentered(this.viewWidth, this.viewHeight);

            this.presenter = ServiceProvider.Current.GetRequiredService<IValueOwner<MapPresenter>>();
            // Runs on the host object, so it keeps going after the panels close.
            Turbine.Unity.MonoBehaviourHost.Instance.StartCoroutine(this.InitializeMapPresenter(location));
        }
    }

    private readonly int viewWidth = 10;
    private readonly int viewHeight = 18;

    private IEnumerator InitializeMapPresenter(GameShared.Map.MapRect location)
    {
        // Waits one frame at a time until the map presenter exists, then preloads the area before
        // starting the scene transition to that location.
        while (this.presenter.Value == null)
        {
            yield return null;
        }
        this.presenter.Value.PreloadArea(location);
        SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap, new GameShared.Map.MapRect?(location));
    }

    /// <summary>
    /// This method is used to compare different SeatOfPowerEntryManagers.
    /// This is used to sort the Seats of Power in the panel.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int CompareTo(SeatOfPowerEntryManager other)
    {
        // Sort order is descending by influence tier, then descending by required allegiance size,
        // and ascending by friendly name only when both are tied.
        if (this.SoPData.InfluenceTier > other.SoPData.InfluenceTier)
        {
            return -1;
        }
        else if (this.SoPData.InfluenceTier < other.SoPData.InfluenceTier)
        {
            return 1;
        }
        if (this.SoPData.RequiredAllegianceSize > other.SoPData.RequiredAllegianceSize)
        {
            return -1;
        }
        else if (this.SoPData.RequiredAllegianceSize < other.SoPData.RequiredAllegianceSize)
        {
            return 1;
        }
        // String.Compare is culture-sensitive, so names with the same tier and size may order
        // differently between locales.
        return String.Compare(this.SoPData.FriendlyName, other.SoPData.FriendlyName);
    }
}
