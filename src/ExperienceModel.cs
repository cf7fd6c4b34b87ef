/*
 * Keeps two copies of the player's experience for one currency entry: TargetXP holds the latest
 * known values and DisplayXP is what the progress bar shows. While the `updating` flag is set, a
 * per-frame handler on the Unity task scheduler moves DisplayXP toward TargetXP and rolls it over
 * into new levels. When DisplayXP catches up, a second per-frame handler waits eight seconds and
 * then asks the player-info service for fresh values. AddExperience changes the target locally
 * unless the gain reaches the level threshold, in which case the server is asked for the new
 * values. Callers are expected to run InitializeValues before AddExperience.
 */
using GameClient;
using GameShared;
using GamePlayerInfoServiceClient;
using System;
using System.Collections.Generic;
using Turbine.ComponentModel;
using Turbine.Json;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using Turbine;

[Service]
public class ExperienceModel : NotificationObject, IDisposable
{
	/// <summary>
	/// Seconds the resync handler waits after an animation finishes before it asks the server for
	/// fresh values.
	/// </summary>
	private const float resyncDuration = 8f;

	/// <summary>
	/// Countdown in seconds for UnityTaskScheduler_UpdateResyncExperience; it is set to
	/// resyncDuration each time that handler is attached or fires.
	/// </summary>
	private float resyncTimer;
    
    /// <summary>
    /// Experience per second that DisplayXP gains while animating; it is recomputed by
    /// UpdateDisplayRate whenever DisplayXP.XPToLevel changes.
    /// </summary>
    private float rate;

    /// <summary>
    /// True while UnityTaskScheduler_UpdateExperience is attached; while it is set,
    /// SyncTargetAndDisplayValues leaves DisplayXP alone so the animation is not cut short.
    /// </summary>
    private bool updating;

    private ExperienceModel.XPModelView displayXP = new ExperienceModel.XPModelView();

	private ExperienceModel.XPModelView targetXP = new ExperienceModel.XPModelView();

    /// <summary>
    /// Snapshot of TargetXP taken in InitializeValues; the animation stop test compares against it.
    /// </summary>
    private ExperienceModel.XPModelView startingXP = new ExperienceModel.XPModelView();

    public ExperienceModel(IUnityTaskScheduler unityTaskScheduler)
	{
		this.TaskScheduler = unityTaskScheduler;
	}

	/// <summary>
	/// Resolves the service from the provider on every call; nothing is cached here.
	/// </summary>
	public static ExperienceModel Current
	{
		get
		{
			return ServiceProvider.Current.GetRequiredService<ExperienceModel>();
		}
	}

	protected IUnityTaskScheduler TaskScheduler { get; private set; }

	public ExperienceModel.XPModelView DisplayXP
	{
		get
		{
			return this.displayXP;
		}
		set
		{
			this.SetProperty<ExperienceModel.XPModelView>(ref this.displayXP, value, "DisplayXP", null);
		}
	}

	public ExperienceModel.XPModelView TargetXP
	{
		get
		{
			return this.targetXP;
		}
		set
		{
			this.SetProperty<ExperienceModel.XPModelView>(ref this.targetXP, value, "TargetXP", null);
		}
	}

	/// <summary>
	/// Loads the first server values into both views and starts the fill animation when the player
	/// already has experience in the current level. The display copies the target's level and
	/// threshold but keeps its own earned amount unless the sync snapped it, and startingXP records
	/// where the animation began.
	/// </summary>
	public void InitializeValues(Dictionary<long, XPInfo> levels)
	{
        ExperienceMetadataTable data = StaticDataProvider.Get<ExperienceMetadataTable>();
        DataID expLevel = data.Get((long)ReservedDataID.CurrencyLordEXP).ExperienceRequiredPerLevelProgression;

		// Runs while `updating` is false, so if the values differ the display is snapped straight
		// to the target.
		SyncTargetAndDisplayValues(levels);
        DisplayXP.Level = TargetXP.Level;
        DisplayXP.XPToLevel = TargetXP.XPToLevel;

        UpdateDisplayRate();

        UpdateDerivedValues(DisplayXP);

        startingXP.Level = TargetXP.Level;
        startingXP.XPEarned = TargetXP.XPEarned;

        // The animation keeps running until TargetXP differs from startingXP, because the stop
        // test in UnityTaskScheduler_UpdateExperience does not fire while the target still equals
        // the snapshot.
        if (TargetXP.XPEarned != 0) 
		{
			this.updating = true;
			ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update += this.UnityTaskScheduler_UpdateExperience;
		}
    }

	/// <summary>
	/// Copies the CurrencyLordEXP entry, if present, into TargetXP. A null dictionary or a missing
	/// key leaves the target unchanged. When no animation is running, DisplayXP jumps to the target
	/// as soon as their level or earned amount differ.
	/// </summary>
	public void SyncTargetAndDisplayValues(Dictionary<long, XPInfo> levels)
	{
		XPInfo value = null;
		if (levels != null && levels.TryGetValue((long)ReservedDataID.CurrencyLordEXP, out value)) {
            TargetXP.Level = value.level;
            TargetXP.XPEarned = value.xp;
            TargetXP.XPToLevel = value.xp_to_level;

            UpdateDerivedValues(TargetXP);
        }
        if (!updating)
        {
            if ((TargetXP.Level != DisplayXP.Level || TargetXP.XPEarned != DisplayXP.XPEarned))
            {
                DisplayXP.Level = TargetXP.Level;
                DisplayXP.XPEarned = TargetXP.XPEarned;
                DisplayXP.XPToLevel = TargetXP.XPToLevel;

                UpdateDisplayRate();

                UpdateDerivedValues(DisplayXP);
            }
        }
    }

    /// <summary>
    /// A threshold of zero or less gives 0 instead of dividing by zero; for example, 250 of 1000
    /// gives 0.25. Setting XPPercentage also refreshes DisplayedPercentage.
    /// </summary>
    public void UpdateDerivedValues(XPModelView values)
    {
        if (values.XPToLevel > 0)
        {
            values.XPPercentage = (float)values.XPEarned / (float)values.XPToLevel;
        }
        else
        {
            values.XPPercentage = 0;
        }
    }

    /// <summary>
    /// Sets the fill speed to one tenth of a level per second, so one full level takes about ten
    /// seconds whatever its size; for example, XPToLevel 5000 gives 500 per second.
    /// </summary>
    private void UpdateDisplayRate()
    {
        rate = DisplayXP.XPToLevel * 0.1f;
    }

	/// <summary>
	/// Applies a gain locally when it stays within the current level. Example: earned 900 of 1000
	/// plus 50 gives 950, which is applied at once; plus 150 gives 1050, which reaches the
	/// threshold, so XPEarned stays at 900 and the server is asked for the new level values.
	/// </summary>
	public void AddExperience(long amount)
	{
        // Turn off update call back until server verifies xp amount
        updating = false;
        // Cancels any pending resync countdown so it cannot overwrite the new target before the
        // animation has finished.
        ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= UnityTaskScheduler_UpdateResyncExperience;
        TargetXP.NewXPEarned = amount + TargetXP.XPEarned;
        if (TargetXP.NewXPEarned >= TargetXP.XPToLevel)
        {
            GetXPValuesDeferred();
        }
        else
        {
            TargetXP.XPEarned = TargetXP.NewXPEarned;
        }

        UpdateDerivedValues(TargetXP);

        // `updating` was cleared above, so this branch depends only on whether the views differ by
        // level or earned amount. Removing the handler before adding it keeps exactly one
        // subscription.
        if (TargetXP != DisplayXP && !updating)
        {
            updating = true;
            ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= UnityTaskScheduler_UpdateExperience;
            ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update += UnityTaskScheduler_UpdateExperience;
        }
    }

	/// <summary>
	/// Fetches the player's info asynchronously and, on the Unity task scheduler, feeds its level
	/// table into SyncTargetAndDisplayValues. If the animation is still running when the reply
	/// arrives, only TargetXP changes.
	/// </summary>
	private void GetXPValuesDeferred()
	{
		GamePlayerInfoService instance = ServiceProvider.Current.GetRequiredService<GamePlayerInfoService>();
		instance.GetMyPlayerInfoDeferred().Then(this.TaskScheduler, (GamePlayerInfoResponse playerInfoResponse) =>
        {
			this.SyncTargetAndDisplayValues(playerInfoResponse.levels);
		});
	}

	/// <summary>
	/// Per-frame step of the bar animation. It first checks whether DisplayXP has reached TargetXP,
	/// then rolls the display into the next level once it is full, then advances the earned amount
	/// by the current rate, clamped so the display cannot pass the target within the same level.
	/// </summary>
	public void UnityTaskScheduler_UpdateExperience(object sender, EventArgs args)
	{
        // Check for stopping condition
        if(TargetXP.Level <= DisplayXP.Level && TargetXP.XPEarned <= DisplayXP.XPEarned && !TargetXP.Equals(startingXP))
        {
			// If we have finished then turn off this update callback
			this.updating = false;
			ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= this.UnityTaskScheduler_UpdateExperience;

			this.resyncTimer = resyncDuration;
			ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update += this.UnityTaskScheduler_UpdateResyncExperience;
			return;
        }

        // A full bar starts the next level at zero, takes the target's threshold and speed, plays
        // the level particles and tells the quest model about the level change.
        if (DisplayXP.XPPercentage >= 1)
        {
			DisplayXP.Level++;
			DisplayXP.XPEarned = 0;
            DisplayXP.XPToLevel = TargetXP.XPToLevel;

			UpdateDisplayRate();

			ExperiencePool.Current.TriggerLevelParticles();
			GameClient.QuestModel.Current.OnLevelChanged();
			UpdateDerivedValues(DisplayXP);
        }

        // Moves at least 1 point per frame. Example: a rate of 500 over a 0.02-second frame gives
        // 10; the float result is truncated, so 1.6 becomes 1.
        long diff = (long) Mathf.Max(1, (rate * Time.deltaTime));
        long clampValue = targetXP.XPEarned;
        // If the target is on a later level, or the display's fraction exceeds the target's, the
        // clamp allows filling to the end of the current level so the roll-over can happen.
        if (DisplayXP.XPPercentage > TargetXP.XPPercentage || TargetXP.Level > DisplayXP.Level)
        {
            clampValue = DisplayXP.XPToLevel;
        }
        // Example: display 980 of 1000 at level 3 with the target at level 4 and 200 earned gives
        // a clamp of 1000 instead of 200, so the bar reaches 100% and the next frame rolls it
        // over.
        DisplayXP.XPEarned = (long)Mathf.Clamp(DisplayXP.XPEarned + diff, 0, clampValue);
        UpdateDerivedValues(DisplayXP);
    }

    /// <summary>
    /// Counts down resyncDuration once, fetches fresh values when it reaches zero, and then
    /// detaches itself. Only AddExperience or a finished animation attaches it again.
    /// </summary>
    public void UnityTaskScheduler_UpdateResyncExperience(object sender, EventArgs args)
    {
		this.resyncTimer -= Time.deltaTime;
		if (this.resyncTimer <= 0f) 
		{
			this.resyncTimer = resyncDuration;
			this.GetXPValuesDeferred();
			ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= this.UnityTaskScheduler_UpdateResyncExperience;
		}
    }

	/// <summary>
	/// Detaches both per-frame handlers; any exception, including one from resolving the scheduler,
	/// is swallowed.
	/// </summary>
	public void Dispose()
	{
        try
        {
			ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= this.UnityTaskScheduler_UpdateExperience;
			ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= this.UnityTaskScheduler_UpdateResyncExperience;
		}
        catch
        {
        }
	}

    /// <summary>
    /// Bindable snapshot of level progress. Equality compares only Level and XPEarned, so two views
    /// with different thresholds or percentages still count as equal.
    /// </summary>
    public class XPModelView : Turbine.ComponentModel.NotificationObject, System.IEquatable<XPModelView>
    {
        private const float barBuffer = 0.062f;

        private int level;

        private long xpEarned;

        private long newXPEarned;

        private long xpToLevel;

        private float xpPercentage;

        private float displayedPercentage;

        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                this.SetProperty<int>(ref level, value, "Level");
            }
        }

        public long XPEarned
        {
            get
            {
                return xpEarned;
            }
            set
            {
                this.SetProperty<long>(ref xpEarned, value, "XPEarned");
            }
        }

        public long NewXPEarned
        {
            get
            {
                return newXPEarned;
            }
            set
            {
                this.SetProperty<long>(ref newXPEarned, value, "NewXPEarned");
            }
        }

        public long XPToLevel
        {
            get
            {
                return xpToLevel;
            }
            set
            {
                this.SetProperty<long>(ref xpToLevel, value, "XPToLevel");
            }
        }

        public float XPPercentage
        {
            get
            {
                return xpPercentage;
            }
            set
            {
                this.SetProperty<float>(ref xpPercentage, value, "XPPercentage");
                // Keeps the bar value in step with the raw fraction; the getter then rescales it.
                DisplayedPercentage = this.XPPercentage;
            }
        }

        /// <summary>
        /// Maps the raw fraction from 0..1 onto 0.124..1, so an empty bar still shows a small part.
        /// For example, 0.5 gives 0.5 × 0.876 + 0.124 = 0.562.
        /// </summary>
        public float DisplayedPercentage
        {
            get
            {
                float buffer = 0.124f;
                float extrapolatedRatio = 1 - buffer;
                return (displayedPercentage * extrapolatedRatio) + buffer;
            }
            private set
            {
                this.SetProperty<float>(ref displayedPercentage, value, "DisplayedPercentage");
            }
        }

        public XPModelView()
        {
        }

        #region IEquatable implementation

        public bool Equals(XPModelView other)
        {
            return Level == other.Level && XPEarned == other.XPEarned;
        }

        /// <summary>
        /// Forwards to Equals on the left operand, so the left side must not be null.
        /// </summary>
        public static bool operator ==(XPModelView lhs, XPModelView rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(XPModelView lhs, XPModelView rhs)
        {
            return !lhs.Equals(rhs);
        }

        public override bool Equals(object i_obj)
        {
            return i_obj is XPModelView && Equals((XPModelView)i_obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
