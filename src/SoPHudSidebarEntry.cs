/*
 * One tier row in the seats-of-power sidebar. It holds the localized tier name and, optionally,
 * the model entry of the seat at that tier. The row listens to its seat's updates so the owning
 * container can recount the seats held by the player's allegiance.
 */
using GameClient;
using GameClient.SeatsOfPower;
using GameShared;
using System;
using Turbine.ComponentModel;

public class SoPHudSidebarEntry : NotificationObject
{
    private SoPHUDSidebarContainer sidebarContainer;
    private string tierName;
    private SeatsOfPowerModelEntry seatEntry;

    public enum InfluenceTier
    {
        PROVINCE = 1,
        REGION,
        KINGDOM,
        THE_IRON_THRONE
    }

    public SoPHudSidebarEntry(SoPHUDSidebarContainer container, int tier)
    {
        sidebarContainer = container;
        // The number is parsed as a numeric enum string, so 3 becomes KINGDOM. The enum member's
        // name is then used as the localization key.
        InfluenceTier currentTier = (InfluenceTier)Enum.Parse(typeof(InfluenceTier), tier.ToString());
        TierName = LocalizationService.Current.Get(currentTier.ToString());
    }

    public void SetSeatDID(DataID? did)
    {
        // A null value clears the seat. Otherwise the entry is fetched or created in the seats
        // model.
        SeatEntry = !did.HasValue ? null : SeatsOfPowerModel.Current.GetOrCreateEntry(did.Value);
    }

    public string TierName
    {
        get { return tierName; }
        set { SetProperty(ref tierName, value); }
    }

    public SeatsOfPowerModelEntry SeatEntry
    {
        get { return seatEntry; }
        // The handler is removed from the old entry before the swap and added to the new one after
        // it, so only the current seat can trigger a recount.
        set
        {
            if (SeatEntry != null)
            {
                SeatEntry.OnUpdated -= SeatEntry_OnUpdated;
            }

            SetProperty(ref seatEntry, value);

            if (SeatEntry != null)
            {
                SeatEntry.OnUpdated += SeatEntry_OnUpdated;
            }
        }
    }

    private void SeatEntry_OnUpdated(GameClient.SeatsOfPower.SeatsOfPowerModelEntry seatEntry)
    {
        sidebarContainer.UpdateSeatsOwnedByAllegiance();
    }
}
