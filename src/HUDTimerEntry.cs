using System;
using GameShared;
using Turbine.ComponentModel;
using UnityEngine;

/// <summary>
/// HUDTimerEntry is a base class for building, training, research, and pretty much any other HUD status.
/// Activity state is determined by the properties time remaining, time available, and idle state.
/// If time remaining is greater than zero, then *some* action is being taken.
/// 
/// If this action is the only thing taking place, the generic activity state appears.
/// When more timers are going, only favor the highest timer, aka if time remaining is greater than current, 
/// the entry will appear as the active timer (and then the correct action state),
/// </summary>
public abstract class HUDTimerEntry : Turbine.Unity.NotificationMonoBehaviour
{
    // Variables for updating the animated state
    private float timeOfNextUpdate;
    private bool isIdle;
    private bool hidden;
    private bool highlight;
    private string text;
    private float fillPercentage;

    /// <summary>
    /// Subclasses may write these fields directly, which skips the setters and their OnUpdate and
    /// activity refresh.
    /// </summary>
    protected int secondsRemaining;
    protected bool isAvailable = true;
    protected int secondsAvailable;
    protected bool inProgress;

    public event Action<HUDTimerEntry> OnUpdate;

    public bool IsIdle
    {
        get { return isIdle; }
        set { SetProperty(ref isIdle, value); }
    }

    public bool Hidden
    {
        get { return hidden; }
        set
        {
            // OnUpdate fires only when the value actually changes.
            if (SetProperty(ref hidden, value))
            {
                TriggerOnUpdate();
            }
        }
    }

    public bool Highlight
    {
        get { return highlight; }
        set { SetProperty(ref highlight, value); }
    }

    public string Text
    {
        get { return text; }
        set { SetProperty(ref text, value); }
    }

    /// <summary>
    /// Percent bar filled, from StartTime to FinishTime
    /// </summary>
    public float FillPercentage
    {
        get { return fillPercentage; }
        set { SetProperty(ref fillPercentage, value); }
    }

    public virtual int SecondsRemaining
    {
        get { return secondsRemaining; }
        set
        {
            // InProgress follows the new value: zero or less means not in progress, anything above
            // zero means in progress.
            if (SetProperty(ref secondsRemaining, value))
            {
                UpdateActivityState();
                TriggerOnUpdate();
                if (this.SecondsRemaining <= 0)
                {
                    this.InProgress = false;
                }
                else
                {
                    this.InProgress = true;
                }
            }
        }
    }

    public int SecondsAvailable
    {
        get { return secondsAvailable; }
        set
        {
            if (SetProperty(ref secondsAvailable, value))
            {
                UpdateActivityState();
                TriggerOnUpdate();
            }
        }
    }

    public bool IsAvailable
    {
        get { return isAvailable; }
        set
        {
            if (SetProperty(ref isAvailable, value))
            {
                TriggerOnUpdate();
            }
        }
    }

    public bool InProgress
    {
        get { return inProgress; }
        set { SetProperty(ref inProgress, value); }
    }

    ICommand goToCommand;
    public ICommand GoToCommand
    {
        get { return goToCommand ?? (goToCommand = new RelayCommand(arg => PerformHUDTimerAction())); }
    }

    private DateTime startTimeUtc;
    /// <summary>
    /// Used to calculate the change to the percentage fill bar, from StartTime to FinishTime
    /// </summary>
    public DateTime StartTimeUtc
    {
        get { return startTimeUtc; }
        set { SetProperty(ref startTimeUtc, value, "StartTime"); }
    }

    private DateTime finishTimeUtc;
    /// <summary>
    /// Used to calculate the change to the percentage fill bar, from StartTime to FinishTime
    /// </summary>
    public DateTime FinishTimeUtc
    {
        get { return finishTimeUtc; }
        // Raises the change under "StartTime", the same name the start time uses, so a FinishTime
        // binding gets no notice of its own.
        set { SetProperty(ref finishTimeUtc, value, "StartTime"); }
    }

    protected void TriggerOnUpdate()
    {
        if (OnUpdate != null)
        {
            OnUpdate(this);
        }
    }

    /// <summary>
    /// Returns true or false as to whether the timer is recommended for highlight
    /// </summary>
    public virtual bool IsRecommendedForHighlight()
    {
        return false;
    }

    private void OnDisable()
    {
        Highlight = false;
    }

    private void Update()
    {
        // Runs every frame. Example: with a start 30 s ago and a 120 s span, the fill is 0.25. The
        // value goes past 1 after the finish, and when start equals finish it divides by zero and
        // gives NaN or infinity.
        FillPercentage = (float)((((DateTimeService.Current.UtcNow - StartTimeUtc).TotalSeconds) / (FinishTimeUtc - StartTimeUtc).TotalSeconds));

        // Throttles RefreshTimers to at most once per second of game time.
        if (timeOfNextUpdate >= Time.time)
        {
            return;
        }

        timeOfNextUpdate = Time.time + 1.0f;
        RefreshTimers();
    }

    protected virtual void RefreshTimers() { }
    public abstract void UpdateActivityState();
    public abstract void PerformHUDTimerAction();
}
