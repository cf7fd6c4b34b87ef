#region using
using System;
using System.Linq;

using Turbine;
using Turbine.Unity;
using Turbine.Bindings;
using Turbine.Unity.Bindings;
using Turbine.ComponentModel;
using Turbine.Collections;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

using UnityEngine;

using GameShared;
using GameShared.Map;

using GameClient;
using GameClient.Map;
using GameClient.SeatsOfPower;
#endregion

/// <summary>
/// This class is responsible for managing the display of information in the Seat of Power Detail Panel
/// </summary>
public class SeatOfPowerDetailManager : NotificationObject, IInitializable
{
    /// <summary>
    /// Binding target that receives SeatModelEntry.OwnerIID. Setting OwnerGuid this way also
    /// refreshes OwnerName.
    /// </summary>
    public static readonly IBindingTarget OwnerGuidProperty = PropertyBindingTarget.Register<SeatOfPowerDetailManager>("OwnerGuid");

    private Turbine.Logging.ILogger Log { get; set; }

    public SeatOfPowerDetailManager()
    {
        Log = LogManager.GetLogger<SeatOfPowerDetailManager>();
        bindingsCollection = new BindingsCollection(this);
        // The binding path goes through SeatModelEntry, so the owner follows whichever entry is
        // assigned.
        BindingBase ownerGuidBinding = Binding.Create(this, "SeatModelEntry.OwnerIID");
        bindingsCollection.SetBinding(OwnerGuidProperty, ownerGuidBinding);
    }

    #region Data

    /// <summary>
    /// Set only through Initialize.
    /// </summary>
    private GameShared.SeatOfPowerMetadata soPData;
    /// <summary>
    /// Get / Set this panel's SeatOfPowerMetadata 
    /// </summary>
    public GameShared.SeatOfPowerMetadata SoPData
    {
        get { return soPData; }
    }

    /// <summary>
    /// Null means the seat is not placed on the map. GoToLocation then only logs a warning.
    /// </summary>
    private GameShared.Map.MapRect? soPMapRect;

    private SeatsOfPowerModelEntry seatModelEntry;

    private BindingsCollection bindingsCollection;

    /// <summary>
    /// Get / Set this panel's SeatOfPowersModelEntry
    /// </summary>
    public SeatsOfPowerModelEntry SeatModelEntry
    {
        get
        {
            return seatModelEntry;
        }

        // The old entry's handlers are removed before the swap, so a replaced entry no longer
        // calls into this manager.
        set
        {
            if (seatModelEntry != null)
            {

                seatModelEntry.DeregisterForBubbleSpawnedEvent(HandleBubbleSpawnedEvent);
                // The same handler must be passed here as at registration, or the removal does
                // nothing.
                seatModelEntry.DeregisterForBubbleExpiredEvent(OnSeatOfPowerDataChanged);

            }

            // Assigning the property triggers the OwnerIID binding and so updates OwnerGuid.
            SetProperty(ref seatModelEntry, value);

            if (SeatModelEntry != null)
            {
                seatModelEntry.RegisterForBubbleSpawnedEvent(HandleBubbleSpawnedEvent);
                seatModelEntry.RegisterForBubbleExpiredEvent(OnSeatOfPowerDataChanged);

            }

        }
    }
    #endregion

    #region Binding Properties
    
    #region FocusTexture
    private void UpdateFocusTexture()
    {
        // This reads SoPData.Image, so Initialize must have run first. The texture arrives later,
        // through the deferred call.
        AssetBundleUtils.FetchAssetDeferred<Texture2D>(SoPData.Image).Then((Texture2D loadedTexture) =>
        {
            FocusTexture = loadedTexture;
        });
    }

    private Texture2D focusTexture;
    public Texture2D FocusTexture
    {
        get { return focusTexture; }
        set { SetProperty(ref focusTexture, value); }
    }

    #endregion  //end FocusTexture


    #region SoPMapCoord
    private GameShared.Map.MapCoord soPMapCoord;
    public GameShared.Map.MapCoord SoPMapCoord
    {
        get { return soPMapCoord; }
        set { SetProperty(ref soPMapCoord, value); }
    }
    #endregion  //end SoPMapCoord

    #region OwnerGuid
    private Guid ownerGuid = Guid.Empty;
    public Guid OwnerGuid
    {
        get { return ownerGuid; }
        // Every set, even to the same value, recomputes OwnerName.
        set
        {
            SetProperty(ref ownerGuid, value);
            UpdateOwnerName();
        }
    }
    #endregion // end OwnerGuid

    #region OwnerTitle
        private string ownerTitle;
    public string OwnerTitle
    {
        get { return ownerTitle; }
        set { SetProperty(ref ownerTitle, value); }
    }
    #endregion // end OwnerTitle
        
    #region OwnerName

    /// <summary>
    /// How the binding handles the change from an event.  This is a helper
    /// for OnSeatOfPowerDataChange where sometimes that guid has changed, but the name wasn't being updated correctly.
    /// Here we can kick off a check if the seatModelEntry didn't have a bubble, but it was a pve camp that owned it.
    /// </summary>
    /// <param name="id"></param>
    private void HandleBubbleSpawnedEvent(DataID id)
    {
        //just fire updateownerName so that in it will pass in the alliance id.
        UpdateOwnerName();
    }

    /// <summary>
    /// Helper methd to update the name based on conditions.
    /// </summary>
    private void UpdateOwnerName()
    {
        // MyPlayer is read before the branches and used only when comparing against the local
        // player.
        PlayerInfo myPlayer = PlayerModel.Current.MyPlayer;

        // An empty guid means no player owns the seat.
        if (Guid.Empty == OwnerGuid)
        {
            // An active bubble (its allegiance is set and time remains) takes priority. The
            // allegiance guid is shown as text.
            if (seatModelEntry != null && seatModelEntry.BubbleAllegianceID != Guid.Empty && seatModelEntry.SecondsRemainingOnBubble != 0)
            {

                OwnerName = seatModelEntry.BubbleAllegianceID.ToString();
            }
            else if (SoPData != null)
            {

                // Otherwise the owner is taken to be the seat's NPC camp.
                OwnerName = GameShared.StaticDataProvider.Get<GameShared.PvECampTable>().GetCamp(SoPData.NPCCamp).FriendlyName;
            }
            else
            {
                // Shown when there is neither an entry nor metadata.
                OwnerName = "Unknown";
            }

        }
        else if (OwnerGuid == myPlayer.PlayerId)
            OwnerName = myPlayer.name;
        else
            OwnerName = OwnerGuid.ToString();//because of inappropriateWords, this is location is not being stored in my model.
    }

    private string ownerName;
    public string OwnerName
    {
        get { return ownerName; }
        set { SetProperty(ref ownerName, value); }
    }
    #endregion

    #region Titles
    private NotifyList<SeatOfPowerDetailTitleManager> titlesList = new NotifyList<SeatOfPowerDetailTitleManager>();
    public NotifyList<SeatOfPowerDetailTitleManager> TitlesList
    {
        get { return titlesList; }
        set { SetProperty(ref titlesList, value); }
    }

    #endregion

    #region PropertyList
    private NotifyList<SeatOfPowerDetailPropertyManager> propertyList = new NotifyList<SeatOfPowerDetailPropertyManager>();
    public NotifyList<SeatOfPowerDetailPropertyManager> PropertyList
    {
        get { return propertyList; }
        set { SetProperty(ref propertyList, value); }
    }

    #endregion
    #endregion

    #region IInitializable interface methods

    /// <summary>
    /// Is responsible for populating the panel with all the necessary data on initialization
    /// </summary>
    /// <param name="arg">SeatOfPowerMetadata</param>
    /// <param name="panelType">PanelType</param>
    public void Initialize(object arg, object panelType)
    {
        // A wrong argument type gives null here, and later reads of SoPData will fail. panelType
        // is ignored.
        soPData = arg as GameShared.SeatOfPowerMetadata;
    }

    #endregion

    #region ICommandObjects

    private ICommand goToLocationCommand;

    public ICommand GoToLocationCommand
    {
        get
        {
            // Created once on first use and then reused.
            if (goToLocationCommand == null)
            {
                goToLocationCommand = new RelayCommand(x => { GoToLocation(); });
            }

            return goToLocationCommand;
        }
    }

    /// <summary>
    /// Brief: From a seat of power, you can shift the camera over to the location of the camp.
    /// </summary>
    private void GoToLocation()
    {
        // Copied into a local so the null check and MoveTo use the same value.
        MapRect? soPMapRect = this.soPMapRect;
        if (!soPMapRect.HasValue)
        {
            Log.Warn("This seat of power is not yet placed on the map.");
            return;
        }

        //If clicked from the seatsOfPower panel, this panel manager should be destroyed anyway.  In the meantime, this will make them go away.
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();

        // On the combat map the camera just pans there. From any other mode the scene changes and
        // the rect is passed on to focus.
        if (GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
        {
            CameraTranslationControl cameraTranslationControl = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().TranslationControl;
            cameraTranslationControl.MoveTo(soPMapRect.Value);
        }
        else
        {
            SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap, soPMapRect);
        }
    }
    #endregion


    #region Event handling

    /// <summary>
    /// Registers necessary events pertaining to the display of this panel.
    /// </summary>
    /// <param name="seatModel">The seat model that will provide the required events</param>
    private void RegisterSeatOfPowerEventHandlers(SeatsOfPowerModel seatModel)
    {
        seatModel.OwnerChangedEventDispatcher.RegisterOnOwnerChanged(OnSeatOfPowerDataChanged);
    }

    private void OnSeatOfPowerDataChanged(DataID seatID)
    {
        // Events for other seats are ignored. This needs SoPData to be set.
        if (this.SoPData.DID == seatID)
        {
            SeatsOfPowerModel seatModel = Turbine.ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();
            // Only the data refresh is asked for here. Owner and title updates come through the
            // bindings.
            seatModel.UpdateSeatDataIfNeededDeferred(SoPData.DID);
        }
    }

    /// <summary>
    /// Takes the owner from the seat model entry and rebuilds the list of bestowable titles.
    /// </summary>
    private void UpdateOwnerAndTitles()
    {
        // This needs SeatModelEntry and SoPData to be set. The titles are rebuilt from the static
        // metadata, not from the entry.
        OwnerGuid = SeatModelEntry.OwnerIID;

        // Clear then add, so repeated calls never duplicate titles.
        TitlesList.Clear();

        for (int i = 0; i < SoPData.BestowableTitles.Count; i++)
        {
            SeatOfPowerDetailTitleManager titleItem = new SeatOfPowerDetailTitleManager(SoPData.BestowableTitles[i]);
            TitlesList.Add(titleItem);
        }
    }
    #endregion
}
