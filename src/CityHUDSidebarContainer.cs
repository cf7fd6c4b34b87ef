/*
 * Tracks a set of city timer entries found under a container transform and keeps the collapsed
 * sidebar badge in sync with them. The constructor subscribes to each entry's update event. Every
 * update re-sorts the shared timer list with HudTimerSort, and then UpdateBadging reorders the
 * sibling transforms to match, recounts idle and active timers, finds the shortest positive
 * remaining time and rewrites the title. The sort must run before badging, because badging copies
 * list order into display order.
 */
using System.Collections.Generic;
using Turbine.ComponentModel;
using UnityEngine;
using Turbine.Logging;

/// <summary>
/// Container for the City timer set. Handles updating the collapsed view with Idle and 
/// Active counts as well as the timers themselves. 
/// </summary>
public class CityHUDSidebarContainer : GameClient.HUDSidebarContainer
{
    private int idleCount = 0;

    private int nonIdleCount = 0;

    private int numberOfSecondsRemaining = 0;

    private List<HUDTimerEntry> timers = new List<HUDTimerEntry>();

    protected override GameClient.HUDSidebarManager.TabOpenType TabType
    {
        get
        {
            return GameClient.HUDSidebarManager.TabOpenType.City;
        }
    }

    public int IdleCount
    {
        get { return idleCount; }
        set { this.SetProperty(ref idleCount, value); }
    }

    public int NonIdleCount
    {
        get { return nonIdleCount; }
        set { this.SetProperty(ref nonIdleCount, value); }
    }

    public int NumberOfSecondsRemaining
    {
        get { return numberOfSecondsRemaining; }
        set { this.SetProperty(ref numberOfSecondsRemaining, value); }
    }

    /// <summary>
    /// Each direct child of timerContainer is expected to carry a HUDTimerEntry, since the result
    /// of GetComponent is used without a check.
    /// </summary>
    public CityHUDSidebarContainer(GameClient.HUDSidebarManager statusManager, Transform timerContainer) :
        base(statusManager)
    {
        Title = GameClient.LocalizationService.Current.Get("HUD_TIMER_CITY", true);
        foreach (Transform child in timerContainer)
        {
            HUDTimerEntry timerComponent = child.GetComponent<HUDTimerEntry>();
            timerComponent.OnUpdate += OnHudTimerEntryUpdated;
            timers.Add(timerComponent);
        }

        // Runs once here so the counts and title are filled in before any timer fires an update;
        // the list is not sorted at this point.
        UpdateBadging();
    }

    /// <summary>
    /// Receives an onUpdate event from a timerEntry. This sorts and updates the count and 
    /// time values on the badge in the collapsed view. 
    /// </summary>
    public void OnHudTimerEntryUpdated(HUDTimerEntry entry)
    {
        timers.Sort(HudTimerSort);
        UpdateBadging();
    }

    private void UpdateBadging()
    {
        IdleCount = 0;

        NonIdleCount = 0;

        NumberOfSecondsRemaining = int.MaxValue;

        for (int i = 0; i < timers.Count; i++)
        {
            // Set the display order to equal the sorted order.
            timers[i].transform.SetSiblingIndex(i);

            if (timers[i].IsIdle)
            {
                // Do not count forges.
                if (timers[i] is HUDTimerEntry_Forge)
                    continue;

                IdleCount++;
            }
            else
            {
                NonIdleCount++;

                // Active timers at zero seconds are counted but left out of the minimum, which
                // starts from the int.MaxValue sentinel. Example: active timers at 0, 40 and 25
                // seconds give a minimum of 25.
                if (timers[i].SecondsRemaining > 0)
                {
                    if (timers[i].SecondsRemaining < NumberOfSecondsRemaining)
                    {
                        NumberOfSecondsRemaining = timers[i].SecondsRemaining;
                    }
                }
            }

        }

        // Falls back to 0 when nothing is active or no active timer had time left, so the sentinel
        // never reaches the badge.
        if ((NonIdleCount == 0) || (NumberOfSecondsRemaining == int.MaxValue))
        {
            NumberOfSecondsRemaining = 0;
        }

        // The format receives the active count and the total, and idle forges are left out of the
        // total. Two active timers, one idle timer and one idle forge yield 2 and 3.
        Title = string.Format(GameClient.LocalizationService.Current.Get("TIMERS_CITY", true),
            NonIdleCount, NonIdleCount + IdleCount);
    }

    /// <summary>
    /// This assumes the Timers will not hide that have been sorted.
    /// </summary>
    private int HudTimerSort(HUDTimerEntry x, HUDTimerEntry y)
    {
        // Timers at zero seconds sink to the end and sort among themselves by name, while equal
        // nonzero times fall back to fill percentage. Example: times 0, 45 and 12 sort as 12, 45,
        // 0.
        if ((x.SecondsRemaining == 0) && (y.SecondsRemaining == 0))
        {
            if (x.name == null)
                throw new System.NullReferenceException(
                    $"x.name is null for gameObject {x.gameObject.name}");
            if (y.name == null)
                throw new System.NullReferenceException(
                    $"x.name is null for gameObject {x.gameObject.name}");
            return x.name.CompareTo(y.name);
        }

        if (x.SecondsRemaining == y.SecondsRemaining)
        {
            return x.FillPercentage.CompareTo(y.FillPercentage);
        }

        if (x.SecondsRemaining == 0)
        {
            return 1;
        }
        else if (y.SecondsRemaining == 0)
        {
            return -1;
        }
        else
        {
            return x.SecondsRemaining.CompareTo(y.SecondsRemaining);
        }
    }
}
