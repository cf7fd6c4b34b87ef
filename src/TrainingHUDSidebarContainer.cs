/*
 * Summarizes the training timers in the sidebar. The constructor collects every HUDTimerEntry
 * among the container's direct children and subscribes to their updates. Each update recomputes
 * the idle count, the busy count and the shortest time left, then rewrites the title as busy count
 * over total timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameClient;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using UnityEngine;

public class TrainingHUDSidebarContainer : HUDSidebarContainer
{
    private int nonIdleCount;
    private int idleCount;
    private List<HUDTimerEntry> timers = new List<HUDTimerEntry>();
    private int numberOfSecondsRemaining;

    public TrainingHUDSidebarContainer(HUDSidebarManager statusManager, Transform timerContainer) : base(statusManager)
    {      
        Title = LocalizationService.Current.Get("HUD_TIMER_TRAINING");

        // Children without a HUDTimerEntry are skipped.
        foreach (Transform child in timerContainer)
        {
            HUDTimerEntry timer = child.GetComponent<HUDTimerEntry>();
            if (timer == null)
                continue;

            timer.OnUpdate += Timer_OnUpdate;
            timers.Add(timer);
        }

        UpdateBadging();
    }

    protected override HUDSidebarManager.TabOpenType TabType
    {
        get { return HUDSidebarManager.TabOpenType.Training; }
    }

    #region Update Counts
    public int NonIdleCount
    {
        get { return nonIdleCount; }
        set { SetProperty(ref nonIdleCount, value); }
    }

    public int IdleCount
    {
        get { return idleCount; }
        set { SetProperty(ref idleCount, value); }
    }

    public int NumberOfSecondsRemaining
    {
        get { return numberOfSecondsRemaining; }
        set { SetProperty(ref numberOfSecondsRemaining, value); }
    }

    private void Timer_OnUpdate(HUDTimerEntry obj)
    {
        UpdateBadging();
    }
    #endregion

    /// <summary>
    /// Only the first recommended timer, in child order, is highlighted.
    /// </summary>
    public void HighlightRecommendedTimer()
    {
        for (int i = 0; i < timers.Count; i++)
        {
            if (timers[i].IsRecommendedForHighlight())
            {
                timers[i].Highlight = true;
                break;
            }
        }
    }

    /// <summary>
    /// Every timer refreshes its state, including hidden ones, but hidden timers are left out of
    /// the counts. A timer counts as idle only if it is flagged idle with no time left. All others
    /// count as busy and compete for the minimum. For example, timers with 30 s and 120 s left plus
    /// one idle timer give 2 busy, 1 idle and 30 seconds.
    /// </summary>
    private void UpdateBadging()
    {
        IdleCount = 0;
        NonIdleCount = 0;
        NumberOfSecondsRemaining = Int32.MaxValue;
        for (int i = 0; i < timers.Count; i++)
        {
            timers[i].UpdateActivityState();
            if (timers[i].Hidden)
            {
                continue;
            }

            if (timers[i].SecondsRemaining <= 0 && timers[i].IsIdle)
            {
                IdleCount++;
            }
            else
            {
                NonIdleCount++;
                if (timers[i].SecondsRemaining < NumberOfSecondsRemaining)
                {
                    NumberOfSecondsRemaining = timers[i].SecondsRemaining;
                }
            }
        }

        // Int32.MaxValue serves as the "no minimum yet" marker and becomes 0 when no timer is
        // busy.
        if (NonIdleCount == 0 || NumberOfSecondsRemaining == Int32.MaxValue)
        {
            NumberOfSecondsRemaining = 0;
        }

        // The total uses timers.Count, which includes hidden timers.
        Title = string.Format(LocalizationService.Current.Get("TIMERS_TRAINING"), NonIdleCount, timers.Count);
    }

}
