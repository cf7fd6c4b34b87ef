/*
 * Detail view for the building picked in the potential-buildings carousel on the selected
 * platform. Setting CurrentBuilding recomputes IsUnlocked from the castle level and replaces the
 * model with a fresh level-0 entry, which Update passes to the platform as a visual prefab every
 * frame. On enable it focuses and locks the city camera on the platform and hides UI elements. On
 * disable it unlocks the camera, restores the UI and clears the platform preview, unless the build
 * panel was opened. The open-build command is enabled only while the building is unlocked.
 */
using GameShared;
using UnityEngine;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Bindings;
using Assets.Scripts.Services.City;

public class PlatformPotentialBuildingsUI : Turbine.Unity.NotificationMonoBehaviour
{
    /// <summary>
    /// Set true on enable. OpenBuild sets it false so the platform preview survives into the build
    /// panel.
    /// </summary>
    private bool removePrefab = false;
    private GameClient.PlatformPotentialBuilding currentBuilding;
    public GameClient.PlatformPotentialBuilding CurrentBuilding
    {
        get{
            return currentBuilding;
        }
        set{
            if(SetProperty(ref currentBuilding, value, "CurrentBuilding"))
            {
                UpdateIsUnlocked();
                UpdatePrefab(); 
            }
        }

    }

    private GameClient.BuildingSelectionService buildingSelectionService;
    public GameClient.BuildingSelectionService BuildingSelectionService
    {
        get
        {
            if (buildingSelectionService == null)
            {
                buildingSelectionService = Turbine.ServiceProvider.Current.GetRequiredService<GameClient.BuildingSelectionService>();
            }
            return buildingSelectionService;
        }
    }

    private bool isUnlocked;
    public bool IsUnlocked
    {
        get { return this.isUnlocked; }
        set { 
            this.SetProperty(ref this.isUnlocked, value, "IsUnlocked");
            // Re-evaluates the command's can-execute check, which reads IsUnlocked.
            OpenBuildCommand.SafeUpdate();
        }
    }

    private GameClient.BuildingModelEntry model;
    public GameClient.BuildingModelEntry Model
    {
        get{
            return model;
        }
        set{ 
            SetProperty(ref model, value, "Model");
        }
    }

    private PlatformBase platform;

    private void OnEnable()
    {
        UpdateIsUnlocked();
        removePrefab = true;

        // When nothing is selected, the previously cached platform is kept.
        if (BuildingSelectionService.SelectedPlatform != null)
        {
            platform = BuildingSelectionService.SelectedPlatform;
        }
        
        SlideCamera();
        GameClient.CameraCollectionService.Current.GetCamera<GameClient.GameCameraDirector>(GameClient.eGameMode.City).ToggleUIElements(false);
    }

    private void OnDisable()
    {
        // Reads the service's current platform, not the cached field.
        var platform = BuildingSelectionService.SelectedPlatform;
        var gameCam = GameClient.CameraCollectionService.Current.GetCamera<GameClient.GameCameraDirector>(GameClient.eGameMode.City);

        if ( platform != null && this.removePrefab )
        {
            platform.UpdatePlatformPrefab = null;
        }

        gameCam.LockCameraControl(CameraLockReason, false);        
        gameCam.ToggleUIElementsAction(true);
    }

    static readonly string CameraLockReason = "BuildingPotentialBuildingsIsUp";

    private void UpdateIsUnlocked()
    {
        if (this.CurrentBuilding != null)
        {
            // Unlocked when the castle level is at least the building's required level. For
            // example, castle level 4 against a requirement of 5 gives false.
            this.IsUnlocked = Turbine.ServiceProvider.Current.GetRequiredService<GameClient.BuildingModel>().CurrentCastleLevel >= this.CurrentBuilding.PotentialBuilding.InitialRequiredCastleLevel;
        }
    }

    private ICommand openBuildCommand = null;

    public ICommand OpenBuildCommand
    {
        get
        {
            if (this.openBuildCommand == null)
            {
                // Opening returns the typeless promise of the panel push, and execution is allowed
                // only while IsUnlocked is true.
                this.openBuildCommand = new GameClient.PromiseCommand(
                    (arg) => OpenBuild().ToTypeless(),
                    arg => IsUnlocked);
            }
            return this.openBuildCommand;
        }
    }

    private IPromise<GameClient.PanelView> OpenBuild()
    {
        removePrefab = false;
        
        var options = new GameClient.PanelOptions();
        options.panelType = GameClient.PanelType.BuildingBuild;
        // The build panel is initialized with the chosen building's static data.
        options.ModelInitArg = this.CurrentBuilding.PotentialBuilding;

        return ServiceProvider.Current.GetRequiredService<GameClient.PanelViewService>().PanelViewStack.PushPanelDeferred(options);
    }

    private void SlideCamera()
    {
        if (platform == null)
        {
            return;
        }

        var gameCam = GameClient.CameraCollectionService.Current.GetCamera<GameClient.GameCameraDirector>(GameClient.eGameMode.City);
        gameCam.AnimationControl.UIFocusAndZoom(platform.UICameraPosition, gameCam.ZoomControl.MinFreeZoom + platform.FocusZoomAmount); 
        gameCam.LockCameraControl(CameraLockReason, true);
    }

    void UpdatePrefab()
    {
        if(this.CurrentBuilding == null)
        {
            return;
        }
        // Assigns the field directly, so no Model change notification is raised.
        this.model = new GameClient.BuildingModelEntry(this.CurrentBuilding.PotentialBuilding.DID, 0);
    }

    private void Update()
    {
        if(platform != null)
        {
            if(this.Model != null)
            {
                // Runs every frame while both a platform and a model exist.
                platform.CreateVisualPrefab(Model.BuildingPrefab, true);
            }
        }
    }
}
