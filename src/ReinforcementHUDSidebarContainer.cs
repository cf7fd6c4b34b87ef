/*
 * Shows how many reinforcements are active out of the allowed capacity in the sidebar title. The
 * container subscribes to the reinforcement model's update event and runs its handler once right
 * away. The handler re-reads the cap from the property model and the count from the model's list.
 * The setters rebuild the title only when a value changes.
 */
using GameClient;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.ComponentModel;

public class ReinforcementHUDSidebarContainer : HUDSidebarContainer
{
    private static readonly DataID maxMarchDID = DataID.GetOrCreate("driven_ReinforcementMarchCapacity");
    private const string MaxMarchPropertyName = "driven_ReinforcementMarchCapacity";

    private int reinforcementsActive;
    private int reinforcementsMax;

    public ReinforcementHUDSidebarContainer(HUDSidebarManager statusManager) : base(statusManager)
    {
        // The handler is subscribed and then called directly, so the title is correct before the
        // first update event.
        ServiceProvider.Current.GetRequiredService<ReinforcementModel>().OnReinforcementsUpdated += ReinforcementModel_OnReinforcementsUpdates;

        ReinforcementModel_OnReinforcementsUpdates();
    }

    protected override HUDSidebarManager.TabOpenType TabType
    {
        get { return HUDSidebarManager.TabOpenType.Reinforcements; }
    }

    public int ReinforcementsActive
    {
        get { return reinforcementsActive; }
        set
        {
            if (SetProperty(ref reinforcementsActive, value))
            {
                UpdateTitle();
            }
        }
    }
    public int ReinforcementsMax
    {
        get { return reinforcementsMax; }
        set
        {
            if (SetProperty(ref reinforcementsMax, value))
            {
                UpdateTitle();
            }
        }
    }

    private void ReinforcementModel_OnReinforcementsUpdates()
    {
        // The capacity property value is cast to int. Active is the count of the player's
        // reinforcements, so 2 of a cap of 5 gives a title formatted with 2 and 5.
        ReinforcementsMax = (int)Turbine.ServiceProvider.Current.GetRequiredService<PropertyModel>().GetValueForProperty(maxMarchDID);
        ReinforcementsActive = ServiceProvider.Current.GetRequiredService<ReinforcementModel>().MyReinforcements.Count;
    }

    private void UpdateTitle()
    {
        Title = string.Format(LocalizationService.Current.Get("TIMERS_REINFORCEMENTSACTIVE"), ReinforcementsActive, ReinforcementsMax);
    }
}
