/*
 * Shows seat-of-power ownership changes. On each enable it marks all owner-changed events viewed
 * and refreshes each changed entry's allegiance flag, then while active it pokes every entry's
 * timestamp about once per second.
 */
using GameClient;
using GameClient.SeatsOfPower;
using Turbine;
using UnityEngine;

public class SeatOfPowerOwnerChangedPanelView : PanelView
{
    SeatsOfPowerModel seatModel;

    float timestampDelay = 1;

    private void Awake()
    {
        seatModel = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();
    }

    private void OnEnable()
    {
        seatModel.MarkAllOwnerChangedEventsViewed();
        foreach (var entry in seatModel.SeatsOfPowerChanged)
        {
            entry.UpdateIsMyAllegiance();
        }

        timestampDelay = 1;
    }

    private void Update()
    {
        // Counts down by frame time; once below zero it resets to one second.
        timestampDelay -= Time.deltaTime;
        if (timestampDelay < 0)
        {
            timestampDelay = 1;
            foreach (var entry in seatModel.SeatsOfPowerChanged)
            {
                entry.PokeTimestamp();
            }
        }
    }
}
