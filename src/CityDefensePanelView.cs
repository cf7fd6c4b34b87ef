/*
 * Presents the city wall's defense state and keeps the camera fixed on the wall while shown. Awake
 * fetches three driven property entries from PropertyModel, subscribes to their change events and
 * copies their values into bindable ExtinguishCost, RepairAmount and BurnDamage; OnDestroy removes
 * the same handlers. OnEnable hides the city UI, focuses on the wall platform and locks camera
 * control under a named reason, and OnDisable releases it. Setting DefenseState refreshes text,
 * color, flags and command availability, which are looked up in a serialized per-state mapping
 * list. The context menu methods change CityDefenseModel directly for testing in the editor.
 */
using Turbine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Turbine.Unity.UI;
using GameClient;
using Turbine.Unity.Bindings;
using Turbine.Unity;
using System.Security.Cryptography;
using Turbine.ComponentModel;
using Assets.Scripts.Services.City;
using GameShared;
using Turbine.Json;
using Turbine.Logging;
using UnityEngine;

/// <summary>
/// City defense panel view.
/// </summary>
public class CityDefensePanelView : PanelView
{
	/// <summary>
	/// These entries are kept so OnDestroy can unsubscribe from exactly the objects subscribed in
	/// RegisterForUpdates.
	/// </summary>
	protected PropertyModelEntry drivenWallExtinguishCostProperty;
	protected PropertyModelEntry drivenWallRepairAmountProperty;
	protected PropertyModelEntry drivenWallBurnDamageProperty;

	public static DataID WallExtinguishCostPropDID = DataID.GetOrCreate("driven_WallExtinguishCost");
	public static DataID WallRepairAmountPropDID   = DataID.GetOrCreate("driven_WallRepairAmount");
	public static DataID WallBurnDamagePropDID     = DataID.GetOrCreate("driven_WallBurnDPS");

	private CityDefenseModel cityDefModel;


	private GameCameraDirector cityCamera;
	private BuildingModelEntry wallEntry;
	/// <summary>
	/// The same reason string is passed when locking and unlocking, so the unlock matches this
	/// panel's lock.
	/// </summary>
	private static readonly string CameraLockReason = "CityDefensePanel";

	/// <summary>
	/// One entry per state is expected; a state missing from the list makes
	/// GetCityDefenseStateMapping log an error and return null.
	/// </summary>
	[SerializeField]
	private List<CityDefenseStateMapping> defenseStateMapping;

	private CityDefenseState defenseState;
	private bool isDamaged;
	private bool isRepairing;
	private int extinguishCost;
	private int repairAmount;
	private float burnDamage;
	private int burnTime;
	private int repairCooldown;

	/// <summary>
	/// One inspector row describing how a single defense state is shown; colorCode is Color.clear
	/// unless set.
	/// </summary>
	[Serializable]
	public class CityDefenseStateMapping
	{
		public CityDefenseState defenseState;
		public string description;
		public string keyArtAssetName;
		public Color colorCode = UnityEngine.Color.clear;
		public string statusText;
	}

	public BuildingModelEntry WallEntry
	{
		get { return wallEntry; }
		set { this.SetProperty(ref wallEntry, value, "WallEntry"); }
	}

	private Turbine.Logging.ILogger Log { get; set; }

	/// <summary>
	/// This must run before the Update* calls in Awake, since they read PropertyValue from these
	/// entries.
	/// </summary>
	private void RegisterForUpdates()
	{
		PropertyModel propertyModel = ServiceProvider.Current.GetRequiredService<PropertyModel>();
		
		drivenWallExtinguishCostProperty = propertyModel.GetPropertyModelEntry(WallExtinguishCostPropDID);
		drivenWallRepairAmountProperty = propertyModel.GetPropertyModelEntry(WallRepairAmountPropDID);
		drivenWallBurnDamageProperty = propertyModel.GetPropertyModelEntry(WallBurnDamagePropDID);
		
		//subscribe to changes in the model
		drivenWallExtinguishCostProperty.PropertyChanged += OnExtinguishCostChanged;
		drivenWallRepairAmountProperty.PropertyChanged += OnWallRepairAmountChanged;
		drivenWallBurnDamageProperty.PropertyChanged += OnWallBurnDamageChanged;
	}



	void Awake()
	{
		// Unity calls Awake before the first OnEnable, so WallEntry and the property entries exist
		// before SlideAndLockCamera reads WallEntry.
		Log = LogManager.GetLogger<CityDefensePanelView>();

		RegisterForUpdates();
		
		cityCamera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
		cityDefModel = ServiceProvider.Current.GetRequiredService<CityDefenseModel>();
		
		WallEntry = BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(ReservedDataID.Wall);
		
		// These seed the bindable values now, because the handlers only react to later changes.
		UpdateExtinguishCost();
		UpdateRepairAmount();
		UpdateWallBurnDamage();
	}
	

	
	public void OnEnable()
	{
		SlideAndLockCamera();
	}
	
	public void OnDisable()
	{
		UnlockCamera();
	}
	
	private void UnlockCamera()
	{
		// Returns early when no camera was obtained, since there is no lock to release.
		if(cityCamera == null)
		{
			return;
		}
		
		// Passing false releases this reason's lock, and the UI elements hidden in
		// SlideAndLockCamera are shown again.
		cityCamera.LockCameraControl(CameraLockReason, false);
		cityCamera.ToggleUIElements(true);
	}
	
	private void SlideAndLockCamera()
	{
		// The camera is fetched again on every enable instead of reusing the one from Awake.
		cityCamera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
		cityCamera.ToggleUIElements(false);
		
		PlatformBase wallPlatform = WallEntry.GameObject.GetComponent<PlatformBase>();
			
		// The camera only moves when the wall has been built (Level above 0); at level 0 the
		// camera is locked in place. The zoom target is the minimum free zoom plus the platform's
		// focus amount, for example 5 + 2 = 7.
		if(WallEntry.Level > 0)
		{
			cityCamera.AnimationControl.UIFocusAndZoom(wallPlatform.UICameraPosition, cityCamera.ZoomControl.MinFreeZoom + wallPlatform.FocusZoomAmount);
		}
			
		cityCamera.LockCameraControl(CameraLockReason, true);
	}



	protected override void OnDestroy()
	{
		// Quit early if PropertyModel.Current is null.
		// This can happen when exiting the game during city.
		if (PropertyModel.Current == null) {
			return;
		}

		drivenWallExtinguishCostProperty.PropertyChanged -= OnExtinguishCostChanged;
		drivenWallRepairAmountProperty.PropertyChanged -= OnWallRepairAmountChanged;
		drivenWallBurnDamageProperty.PropertyChanged -= OnWallBurnDamageChanged;
	}

	protected void OnExtinguishCostChanged(object sender, PropertyChangedEventArgs e)
	{
		UpdateExtinguishCost();
	}

	private void UpdateExtinguishCost()
	{
		// `(int)` on an object is an unboxing cast, so it throws InvalidCastException unless the
		// boxed value is exactly an int.
		ExtinguishCost = (int)drivenWallExtinguishCostProperty.PropertyValue;
	}
	
	protected void OnWallRepairAmountChanged(object sender, PropertyChangedEventArgs e)
	{
		UpdateRepairAmount();
	}

	private void UpdateRepairAmount()
	{
		RepairAmount = (int)drivenWallRepairAmountProperty.PropertyValue;
	}
	
	protected void OnWallBurnDamageChanged(object sender, PropertyChangedEventArgs e)
	{
		UpdateWallBurnDamage();
	}
	
	private void UpdateWallBurnDamage()
	{
		// The value is unboxed as int and then widened to float, so BurnDamage only ever holds
		// whole numbers.
		BurnDamage = (int)drivenWallBurnDamageProperty.PropertyValue;
	}

	private CityDefenseStateMapping GetCityDefenseStateMapping(CityDefenseState state)
	{
		// A linear search that returns the first matching entry, so any later duplicate for the
		// same state is ignored.
		for(int i=0; i<defenseStateMapping.Count; i++)
		{
			if(state == defenseStateMapping[i].defenseState)
			{
				return defenseStateMapping[i];
			}
		}
		
		Log.Error("Failed to find {0} in CityDefenseStateMapping on {1}", state, this.gameObject.name); 
		return null;
	}
	
	public CityDefenseState DefenseState
	{
		get { return defenseState; }
		set
		{
			// The state is stored first, so the computed getters and the can-execute checks that
			// run next see the new value.
			this.SetProperty(ref defenseState, value, "DefenseState");
			RaisePropertyChanged("Description");
			RaisePropertyChanged("ColorCode");
			RaisePropertyChanged("StatusText");
			UpdateButtons();
			UpdateStateBindings();
		}
	}
	
	private void UpdateButtons()
	{
		RepairWallCommand.SafeUpdate();
		ExtinguishWallCommand.SafeUpdate();
	}
	
	private void UpdateStateBindings()
	{
		// At most one flag is true; other states, such as OnFire, leave both false.
		IsDamaged = DefenseState == CityDefenseState.Damaged;
		IsRepairing = DefenseState == CityDefenseState.Repairing;
	}
	
	public bool IsDamaged
	{
		get { return isDamaged; }
		set { this.SetProperty(ref isDamaged, value, "IsDamaged"); }
	}
	
	public bool IsRepairing
	{
		get { return isRepairing; }
		set { this.SetProperty(ref isRepairing, value, "IsRepairing"); }
	}
	
	public int ExtinguishCost
	{
		get { return extinguishCost; }
		set { this.SetProperty(ref extinguishCost, value, "ExtinguishCost"); }
	}	
	
	public int RepairAmount
	{
		get { return repairAmount; }
		set { this.SetProperty(ref repairAmount, value, "RepairAmount"); }
	}
	
	public float BurnDamage
	{
		get { return burnDamage; }
		set { this.SetProperty(ref burnDamage, value, "BurnDamage"); }
	}

	public int BurnTime
	{
		get { return burnTime; }
		set { this.SetProperty(ref burnTime, value, "BurnTime"); }
	}

	public int RepairCooldown
    {
		get { return repairCooldown; }
		set { this.SetProperty(ref repairCooldown, value, "RepairCooldown"); }
	}

	public string Description
	{
		get
		{
			// Computed on every read from the mapping's description key, localized through
			// LocalizationService.
			CityDefenseStateMapping mapping = GetCityDefenseStateMapping(DefenseState);
			return LocalizationService.Current.Get(mapping.description, true);
		}
	}
	
	public string StatusText
	{
		get
		{
			CityDefenseStateMapping mapping = GetCityDefenseStateMapping(DefenseState);
			return LocalizationService.Current.Get(mapping.statusText, true);
		}
	}
	
	public Color ColorCode
	{
		get
		{
			CityDefenseStateMapping mapping = GetCityDefenseStateMapping(DefenseState);
			// Unlike the text getters, the color is returned as configured, with no localization.
			return mapping.colorCode;
		}
	}
	
	private ICommand repairWallCommand;
	public ICommand RepairWallCommand
	{
		get
		{
			if(repairWallCommand == null)
			{
				repairWallCommand = new RelayCommand(arg =>
				                                     {
					RepairWall();
				},arg =>
				                                     {
					return CanRepairWall();
				});
			}
			return repairWallCommand;
		}
	}
	
	private bool CanRepairWall() 
	{ 
		// Repair is offered only in the Damaged state, and ExtinguishWall only in OnFire;
		// UpdateButtons re-evaluates both checks on each state change.
		return DefenseState == CityDefenseState.Damaged;
	}
	
	private void RepairWall()
	{
		throw new NotImplementedException("Wall repair has not been implemented yet");
	}
	
	private ICommand extinguishWallCommand;
	public ICommand ExtinguishWallCommand
	{
		get
		{
			if(extinguishWallCommand == null)
			{
				extinguishWallCommand = new RelayCommand(arg => 
				                                         {
					ExtinguishWall();
				},arg =>
				                                         {
					return CanExtinguishWall();
				});
			}
			return extinguishWallCommand;
		}
	}
	
	private bool CanExtinguishWall() 
	{
		return DefenseState == CityDefenseState.OnFire;
	}
	
	private void ExtinguishWall()
	{
		throw new NotImplementedException("Fire has not been implemented yet");
	}

	[ContextMenu("ResetWall")]
	public void ResetWall()
	{
		// Restores full defense, a health ratio of 1 and a change rate of 0, then asks the model
		// to register for updates again.
		cityDefModel.CurrentDefense = cityDefModel.MaxDefense;
		cityDefModel.HealthRatio = 1;
		cityDefModel.PlayerHomeInfo.ChangeRate = 0;
		cityDefModel.RegisterForUpdates();
	}
	
	[ContextMenu("DamageWallTest")]
	public void DamageWallTest()
	{
		// Each call removes 0.1 from HealthRatio (1 to 0.9 to 0.8), recomputes CurrentDefense from
		// it and marks the wall Damaged.
		cityDefModel.HealthRatio -= 0.1F;
		cityDefModel.CurrentDefense = cityDefModel.GetCurrentDefense();
		cityDefModel.DefenseState = CityDefenseState.Damaged;
	}
	
	[ContextMenu("StartRepairTest")]
	public void StartRepairTest()
	{
		// Damages the wall first if it is intact, then starts a repair at change rate 2 from the
		// current UTC time.
		if(!cityDefModel.WallIsDamaged())
		{
			DamageWallTest();
		}
		cityDefModel.PlayerHomeInfo.ChangeRate = 2;
		cityDefModel.PlayerHomeInfo.ChangeRateStart = GameShared.DateTimeService.Current.UtcNow;
		cityDefModel.DefenseState = CityDefenseState.Repairing;
	}

	[ContextMenu("SetRegenTimerTest")]
	public void SetRegenTimerTest()
	{
		// Sets the rate start 30 seconds in the future, damages the wall if needed, and then
		// re-registers the model for updates.
		cityDefModel.PlayerHomeInfo.ChangeRateStart = GameShared.DateTimeService.Current.UtcNow + TimeSpan.FromMinutes(0.5);

		if(!cityDefModel.WallIsDamaged())
		{
			DamageWallTest();
		}
		cityDefModel.RegisterForUpdates();
	}
}
