/*
 * Service that tracks the player's city wall defense for bound UI. Initialize subscribes to two
 * driven properties and to PvP combat messages, and it, like each of those events, asks
 * PlayerModel to refresh home info, with at most one request pending. When home info arrives,
 * RefreshAllValues recomputes maximum defense, healing rate, health ratio, current defense and
 * state, and hooks a per-frame scheduler handler if the wall is damaged. The Damaged handler waits
 * out the regen delay and then hands over to the Repairing handler, which recalculates values each
 * frame until the wall is full. Disposal removes the subscriptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Reflection;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Logging;
using GameShared;
using GameClient;
using MapServiceClient;

/// <summary>
/// A GameClient service for managing the state of the city defense model
/// </summary>
[Service]
public class CityDefenseModel : DisposableNotificationObject, IInitializeService
{
    #region Logger
    private readonly Turbine.Logging.ILogger Log = Turbine.Logging.LogManager.GetLogger<CityDefenseModel>();
    #endregion
    #region Data

    /// <summary>
    /// The driven max-defense value becomes MaxDefense in RefreshAllValues. A change to either
    /// driven entry triggers a new player info request.
    /// </summary>
    protected GameClient.PropertyModelEntry drivenMaxCityDefense;
    protected GameClient.PropertyModelEntry drivenWallHealingProperty;

    /// <summary>
    /// The most recent request; while it is pending, RequestPlayerInfo sends no other.
    /// </summary>
    private IPromise getPlayerInfoDeferred;

    private MapHome playerHomeInfo;

    /// <summary>
    /// Set to ChangeRate / 1000 and used as a percent of MaxDefense per second when computing
    /// RepairTime.
    /// </summary>
    private double healingRatePerSecond;

    private float maxDefense;

    private float currentDefense;

    private float healthRatio;

    private CityDefenseState defenseState;

    private int regenTimer;

    private int repairTime;

    private GameClient.PropertyModel propertyModel;

    private GameClient.MessageCenter messageCenter;

    public CityDefenseModel(GameClient.PropertyModel propertyModel, GameClient.MessageCenter messageCenter, IUnityTaskScheduler unityTaskScheduler)
    {
        this.propertyModel = propertyModel;
        this.messageCenter = messageCenter;
        Scheduler = unityTaskScheduler;
    }

    private IUnityTaskScheduler Scheduler { get; set; }

    public MapHome PlayerHomeInfo
    {
        get { return playerHomeInfo; }
        set { SetProperty(ref playerHomeInfo, value, "PlayerHomeInfo"); }
    }

    public double HealingRatePerSecond
    {
        get { return healingRatePerSecond; }
        set { SetProperty(ref healingRatePerSecond, value, "HealingRatePerSecond"); }
    }

    public float MaxDefense
    {
        get { return maxDefense; }
        set { SetProperty(ref maxDefense, value, "MaxDefense"); }
    }

    /// <summary>
    /// Clamped to [0, MaxDefense]: with MaxDefense 1000, 1200 becomes 1000 and -5 becomes 0.
    /// Because the clamp reads MaxDefense, MaxDefense must be set first.
    /// </summary>
    public float CurrentDefense
    {
        get { return currentDefense; }
        set
        {
            if (value > MaxDefense)
                value = MaxDefense;
            else if (value < 0)
                value = 0;
            SetProperty(ref currentDefense, value, "CurrentDefense");
        }
    }

    /// <summary>
    /// Only the upper bound of 1.0 is enforced; values below zero are stored as they are.
    /// </summary>
    public float HealthRatio
    {
        get { return healthRatio; }
        set
        {
            if (value > 1.0f)
                value = 1.0f;
            SetProperty(ref healthRatio, value, "HealthRatio");
        }
    }

    public CityDefenseState DefenseState
    {
        get { return defenseState; }
        set { SetProperty(ref defenseState, value, "DefenseState"); }
    }

    public int RegenTimer
    {
        get { return regenTimer; }
        set { SetProperty(ref regenTimer, value, "RegenTimer"); }
    }

    public int RepairTime
    {
        get { return repairTime; }
        set { SetProperty(ref repairTime, value, "RepairTime");  }
    }

    #endregion
    #region IInitializeService interface
    public void Initialize()
    {
        RegisterEventListeners();
        PlayerHomeInfo = PlayerModel.Current.MapHome;
        Log.Trace("{0} initialized", GetType().Name);
    }

    private void RegisterEventListeners()
    {
        drivenMaxCityDefense = propertyModel.GetPropertyModelEntry(GameShared.ReservedDataID.Driven_CityDefense);
        drivenWallHealingProperty = propertyModel.GetPropertyModelEntry(GameShared.ReservedDataID.Driven_WallHPS);
        drivenMaxCityDefense.PropertyChanged += Property_PropertyChanged;
        drivenWallHealingProperty.PropertyChanged += Property_PropertyChanged;
        messageCenter.PvPCombatCategory.OnNewMessageAdded += PVPCombatCategory_OnNewMessageAdded;
        
        RequestPlayerInfo();
    }
    /// <summary>
    /// Removes both handlers first, so each handler is subscribed at most once and only the one for
    /// the current state stays attached.
    /// </summary>
    public void RegisterForUpdates()
    {
        UnregisterForUpdates();

        switch (DefenseState)
        {
            case CityDefenseState.Damaged:
                Scheduler.Update += Update_RepairDelay;
                break;

            case CityDefenseState.Repairing:
                Scheduler.Update += Update_Repairing;
                break;

            case CityDefenseState.FullHealth:
                break;

            // OnFire and any other state land here; they log an error and no handler is attached.
            default:
                Log.Error("Registering for {0} not handled", DefenseState.ToString());
                break;
        }
    }

    private void UnregisterForUpdates()
    {
        Scheduler.Update -= Update_RepairDelay;
        Scheduler.Update -= Update_Repairing;
    }
    #endregion

    #region Event handling

    /// <summary>
    /// Reacts only to PvP combat messages whose defender list contains the local player's id.
    /// </summary>
    private void PVPCombatCategory_OnNewMessageAdded(IMessage message)
    {
        if (!(message is PvPCombatMessage))
            return;
        if (!((PvPCombatMessage)message).EventData.Defender.Contains(PlayerModel.Current.MyPlayer.PlayerId))
            return;

        RequestPlayerInfo();
    }

    private void Property_PropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        RequestPlayerInfo();
    }
    
    /// <summary>
    /// Runs each frame while Damaged. Once the start time has passed, it switches to Repairing, and
    /// re-registering swaps this handler out for Update_Repairing.
    /// </summary>
    private void Update_RepairDelay(object sender, EventArgs args)
    {
        if (!RepairIsDelayed())
        {
            DefenseState = CityDefenseState.Repairing;
            RegisterForUpdates();
            return;
        }
        RegenTimer = RemainingRegenDelay();
    }

    /// <summary>
    /// Runs each frame while Repairing and stops itself once CurrentDefense reaches MaxDefense.
    /// </summary>
    private void Update_Repairing(object sender, EventArgs args)
    {
        if (!WallIsDamaged())
        {
            DefenseState = CityDefenseState.FullHealth;
            UnregisterForUpdates();
            return;
        }
        HealthRatio = GetUpdatedHealthRatio();
        CurrentDefense = GetCurrentDefense();
        RepairTime = GetRepairTime();
    }

    #endregion

    #region Public functions
    /// <summary>
    /// Example: MaxDefense 1000 and HealingRatePerSecond 0.5 give 5 defense per second; with
    /// CurrentDefense 900, the 100 lost takes 20 seconds. The cast truncates fractional seconds.
    /// </summary>
    private int GetRepairTime()
    {
        return (int)(CurrentDefenseLost() / RawDefenseGainedPerSecond());
    }

    private float RawDefenseGainedPerSecond()
    {
        return MaxDefense * (float)(HealingRatePerSecond / 100d);
    }

    private float CurrentDefenseLost()
    {
        return MaxDefense - CurrentDefense;
    }
    
    public void RequestPlayerInfo()
    {
        if (AlreadyRequestingPlayerInfo())
            return;

        getPlayerInfoDeferred = PlayerModel.Current.UpdateHomeInfoDeferred()
            .Then(Scheduler, () => RefreshAllValues());
    }

    #endregion

    #region Private functions

    private bool AlreadyRequestingPlayerInfo()
    {
        return getPlayerInfoDeferred != null && getPlayerInfoDeferred.IsPending;
    }

    /// <summary>
    /// MaxDefense is set first, even when no home info exists, because the CurrentDefense clamp
    /// depends on it. HealthRatio comes before CurrentDefense, which is derived from it, and the
    /// state is derived from both.
    /// </summary>
    private void RefreshAllValues()
    {
        MaxDefense = (int)drivenMaxCityDefense.PropertyValue;
        if (PlayerModel.Current.MapHome == null)
            return;
        
        PlayerHomeInfo = PlayerModel.Current.MapHome;
        HealingRatePerSecond = PlayerHomeInfo.ChangeRate / 1000.0;
        HealthRatio = GetUpdatedHealthRatio();
        CurrentDefense = GetCurrentDefense();
        DefenseState = GetDefenseState();
        if (WallIsDamaged())
            RegisterForUpdates();
    }

    public float GetCurrentDefense()
    {
        return HealthRatio * MaxDefense;
    }

    /// <summary>
    /// A scheduled future start reports Damaged first. Otherwise, a positive rate means Repairing
    /// and a negative rate means OnFire; an undamaged wall or a zero rate gives FullHealth.
    /// </summary>
    public CityDefenseState GetDefenseState()
    {
        if (WallIsDamaged())
        {
            if (RepairIsDelayed())
                return CityDefenseState.Damaged;

            if (HealingRatePerSecond > 0)
                return CityDefenseState.Repairing;

            if (HealingRatePerSecond < 0)
                return CityDefenseState.OnFire;
        }

        return CityDefenseState.FullHealth;
    }

    public bool WallIsDamaged()
    {
        return CurrentDefense < MaxDefense;
    }

    public bool RepairIsDelayed()
    {
        return GetStartTime() > DateTimeService.Current.UtcNow;
    }

    /// <summary>
    /// The change projected since the start time is added to the stored defense and divided by the
    /// home's maximum. For example, 10 seconds at ChangeRate 2 from 80 of 100 gives (20 + 80) / 100
    /// = 1.0.
    /// </summary>
    private float GetUpdatedHealthRatio()
    {
        return (HealthPercentageDelta() + playerHomeInfo.CurrentDefense) / PlayerHomeInfo.MaxDefense;
    }

    private float HealthPercentageDelta()
    {
        return (float)TimePassedSinceLastAttacked().TotalSeconds * (float)playerHomeInfo.ChangeRate;
    }
    
    private TimeSpan TimePassedSinceLastAttacked()
    {
        return DateTimeService.Current.UtcNow - GetStartTime();
    }

    private int RemainingRegenDelay()
    {
        return (int)GetStartTime().Subtract(DateTimeService.Current.UtcNow).TotalSeconds;
    }

    /// <summary>
    /// Uses the later of the last quantity update and the change-rate start. A time in the future
    /// means regeneration has not begun yet.
    /// </summary>
    private DateTime GetStartTime()
    {
        return PlayerHomeInfo.QuantityUpdatedTime > PlayerHomeInfo.ChangeRateStart ? PlayerHomeInfo.QuantityUpdatedTime : PlayerHomeInfo.ChangeRateStart;
    }
    #endregion
    #region IDisposable interface
    protected override void OnDisposed()
    {
        Unsubscribe();
        base.OnDisposed();
    }

    /// <summary>
    /// Exceptions thrown while removing the scheduler and message-center handlers are caught and
    /// ignored, so disposal still completes.
    /// </summary>
    private void Unsubscribe()
    {
        drivenMaxCityDefense.PropertyChanged -= Property_PropertyChanged;
        drivenWallHealingProperty.PropertyChanged -= Property_PropertyChanged;
        try
        {
            UnregisterForUpdates();
            GameClient.MessageCenter.Current.PvPCombatCategory.OnNewMessageAdded -= PVPCombatCategory_OnNewMessageAdded;
        }
        catch(Exception e)
        {}
    }
    #endregion
}
