/*
 * Shows one boost, looked up by the serialized id, only while that boost still has time left. The
 * state is recomputed on enable, on each boost model update and on the base class's roughly
 * once-per-second refresh. The boost's start and end times are copied in so the base class can
 * compute the fill bar.
 */
using Turbine.ComponentModel;
using UnityEngine;
using GameShared;

public class HUDTimerEntry_Boost : HUDTimerEntry 
{
    [SerializeField]
    private string BoostEntryID = string.Empty;
    DataID boostEntryDID;

    private void Start()
    {
        BoostModel.Current.Updated += BoostModel_Updated;
        boostEntryDID = DataID.GetOrCreate(BoostEntryID);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        try
        {
            // Unsubscribing is skipped if the model is already gone, and any exception during
            // teardown is swallowed.
            if (BoostModel.Current == null)
                return;
            BoostModel.Current.Updated -= BoostModel_Updated;
        }
        catch{}
    }

    private void OnEnable()
    {
        UpdateActivityState();
    }

    private void BoostModel_Updated()
    {
        UpdateActivityState();
    }

    /// <summary>
    /// Treated as informational only, does nothing 
    /// </summary>
    public override void PerformHUDTimerAction()
    {
    }

    protected override void RefreshTimers()
    {
        base.RefreshTimers();
        UpdateActivityState();

        BoostModelEntry foundEntry;
        if (BoostModel.Current.TryGetItemOfType(boostEntryDID, out foundEntry))
        {
            if (foundEntry != null)
            {

                // These feed the FillPercentage that the base Update recomputes every frame.
                this.StartTimeUtc = foundEntry.StartTime;
                this.FinishTimeUtc = foundEntry.EndTime;
            }
        }
    }

    public override void UpdateActivityState()
    {
        BoostModelEntry matchedEntry;
        if (!BoostModel.Current.TryGetItemOfType(boostEntryDID, out matchedEntry))
        {
            this.Hidden = true;
            return;
        }

        // Only show this container while the boost has time remaining
        int tempTimeRemaining = (int)(matchedEntry.EndTime - DateTimeService.Current.UtcNow).TotalSeconds;
        // The cast truncates toward zero: 90.7 s left gives 90, and 0.5 s past the end gives 0,
        // which still shows. The entry is hidden only from one full second past the end.
        if (tempTimeRemaining < 0)
        {
            this.Hidden = true;
            return;
        }

        this.Hidden = false;

        Text = matchedEntry.BoostStaticData.Name;
        IsIdle = false; // this is a timer, so always ACTIVE
        // The base setter sets InProgress to true only when the value is above zero, and raises
        // OnUpdate only when the value changes.
        SecondsRemaining = tempTimeRemaining;
    }
}
