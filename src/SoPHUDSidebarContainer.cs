/*
 * Fills the seats-of-power sidebar tab with one row per influence tier. The constructor creates
 * the rows from the highest tier down and then loads seats for the player's home. Each home-info
 * update clears every row and asks the seat service which seats cover the home's map position.
 * Each returned seat is placed in the row for its tier. Rows call back into
 * UpdateSeatsOwnedByAllegiance whenever their seat changes, so the owned count stays current.
 */
using GameClient;
using GameClient.SeatsOfPower;
using GameShared;
using SeatOfPowerServiceClient;
using System;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using Turbine.Collections;

public class SoPHUDSidebarContainer : HUDSidebarContainer
{
    private static int influenceTierCount = 4;
    private int seatsOwnedByMyAllegiance = 0;
    private NotifyList<SoPHudSidebarEntry> seatEntries = new NotifyList<SoPHudSidebarEntry>();

    public SoPHUDSidebarContainer(HUDSidebarManager statusManager) : base(statusManager)
    {
        // Rows are added from tier 4 down to tier 1, so index 0 holds the top tier and index 3
        // holds the lowest one.
        for (int i = influenceTierCount; i > 0; i--)
        {
            SeatEntries.Add(new SoPHudSidebarEntry(this, i));
        }

        Current_HomeInfoUpdatedEvent(null, null);
        PlayerModel.Current.HomeInfoUpdatedEvent += Current_HomeInfoUpdatedEvent;
    }

    protected override HUDSidebarManager.TabOpenType TabType
    {
        get { return HUDSidebarManager.TabOpenType.Sops; }
    }

    public NotifyList<SoPHudSidebarEntry> SeatEntries
    {
        get { return seatEntries; }
        set { SetProperty(ref seatEntries, value); }
    }

    public int SeatsOwnedByMyAllegiance
    {
        get { return seatsOwnedByMyAllegiance; }
        set { SetProperty(ref seatsOwnedByMyAllegiance, value); }
    }

    /// <summary>
    /// Recounts from zero over all rows, skipping rows without a seat, so repeated calls never
    /// double-count.
    /// </summary>
    public void UpdateSeatsOwnedByAllegiance()
    {
        SeatsOwnedByMyAllegiance = 0;

        foreach (SoPHudSidebarEntry entry in SeatEntries)
        {
            if (entry.SeatEntry != null && entry.SeatEntry.OwnedByMyAllegiance)
            {
                SeatsOwnedByMyAllegiance++;
            }
        }
    }

    #region PlayerModel HomeInfo

    //called during a home updated event so the seat entries are completely refreshed
    private void Current_HomeInfoUpdatedEvent(object sender, EventArgs e)
    {
        // All rows are cleared before the lookup. If there is no map home, the method returns with
        // the rows left empty.
        foreach (SoPHudSidebarEntry entry in SeatEntries)
        {
            entry.SetSeatDID(null);
        }

        IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
        if (PlayerModel.Current.MapHome == null) return;
        GameShared.Map.MapCoord center = PlayerModel.Current.MapHome.location.Center;

        // The continuation runs through the Unity task scheduler. It also moves each seat to the
        // front of the model's request list.
        ServiceProvider.Current.GetRequiredService<SeatOfPowerService>().GetWorldMapInfoDeferred(
            (int)center.x, (int)center.y).Then(scheduler, response =>
            {
                foreach (DataID seatDID in response.SeatsOfPower)
                {
                    SeatsOfPowerModel.Current.InsertSeatAtFrontOfRequestList(seatDID);
                    var seat = StaticDataProvider.Get<SeatOfPowerTable>().Get((long)seatDID);
                    // The index is the reverse of the tier: a tier-4 seat goes to index 0 and a
                    // tier-1 seat goes to index 3, which matches the order of the constructor
                    // loop.
                    SeatEntries[influenceTierCount - seat.InfluenceTier].SetSeatDID(seatDID);
                }

                UpdateSeatsOwnedByAllegiance();
            });
    }
    #endregion
}
