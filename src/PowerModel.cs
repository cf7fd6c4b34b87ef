/*
 * Tracks the player's power in two forms. ServerPower comes from the cached driven_Power property,
 * floored at zero. DisplayedPower is the number shown on screen and animated. ModifyPower adds
 * pending amounts, which UpdateDisplayedPower counts into DisplayedPower over roughly a second of
 * frames once StartUpdateDisplayedPower hooks it to Update. When the server value changes, or the
 * feedback queue empties, while the two differ, an eight-second timer starts. When it runs out and
 * they still differ, a power-adjust notification is queued, or the display is set straight to the
 * server value.
 */
using System;
using System.ComponentModel;

using UnityEngine;

using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Tasks;

using PropertyCacheServiceClient;
using GameShared;

using GameClient;

[Service]
public class PowerModel : NotificationObject, IInitializeService, IDisposable
{
    public event Action<float, Vector3> PowerModified;
    const float resyncDuration = 8f;
    const int ResyncNotificationThreshold = 10;
    const float modifyTime = 1f;
    int displayedPower;

    public int ServerPower
    {
        get
        {
            // Truncates the cached double, then floors at zero: 12.9 gives 12 and -3.7 gives 0.
            // Reading the entry also requests a refresh.
            int power = (int)powerEntry.PropertyValue;
            if (power <= 0)
            {
                power = 0;
            }
            return power;
        }
    }

    public int DisplayedPower
    {
        get
        {
            return displayedPower;
        }
        set
        {
            SetProperty(ref displayedPower, value);
        }
    }

    PropertyModel propertyModel;
    FeedbackPriorityQueue feedbackPriorityQueue;
    IUnityTaskScheduler unityTaskScheduler;
    PanelViewService panelViewService;
    AnalyticsManager analyticsManager;

    public PowerModel(PropertyModel propertyModel, FeedbackPriorityQueue feedbackPriorityQueue, PanelViewService panelViewService, AnalyticsManager analyticsManager, IUnityTaskScheduler unityTaskScheduler)
    {
        this.propertyModel = propertyModel;
        this.feedbackPriorityQueue = feedbackPriorityQueue;
        this.panelViewService = panelViewService;
        this.unityTaskScheduler = unityTaskScheduler;
        this.analyticsManager = analyticsManager;
    }

    /// <summary>
    /// powerEntry must be set first, because ServerPower, the change handler and the initial
    /// DisplayedPower all read it.
    /// </summary>
    public void Initialize()
    {
        powerEntry = propertyModel.GetPropertyModelEntry(powerDID);
        feedbackPriorityQueue.PriorityQueuePriorityCountChanged += OnPriorityQueuePriorityCountChanged;
        powerEntry.PropertyChanged += OnPowerPropertyChanged;
        DisplayedPower = ServerPower;
        resyncTimer = resyncDuration;

        // Stamps the current server power on every analytics event that carries the common event
        // data.
        analyticsManager.SendingEvent += (s, e) => {
            if (e.Event == null)
            {
                return;
            }

            ICommonEventData commonEvent = e.Event as ICommonEventData;
            if (commonEvent != null)
            {
                commonEvent.player_power = ServerPower;
            }
        };
    }

    /// <summary>
    /// Does nothing while the feedback queue has items; the queue-count handler picks the check up
    /// once it empties. A DisplayedPower of 0 is treated as not yet shown and is set directly.
    /// </summary>
    void OnPowerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (!feedbackPriorityQueue.IsPriorityQueueEmpty())
        {
            return;
        }

        if (DisplayedPower == 0)
        {
            DisplayedPower = ServerPower;
            return;
        }

        if (ServerPower != DisplayedPower)
        {
            resyncTimer = resyncDuration;
            // Restarts the timer each time the value differs; the handler stays registered only
            // once.
            unityTaskScheduler.Update -= UpdateResyncTimer;
            unityTaskScheduler.Update += UpdateResyncTimer;
        }
    }

    float modifyAmount;
    float amountRemaining;

    /// <summary>
    /// The latest amount replaces modifyAmount, which sets the direction and speed, while
    /// amountRemaining accumulates across calls. The animation itself only starts through
    /// StartUpdateDisplayedPower.
    /// </summary>
    public void ModifyPower(long amount, float time, Vector3 startPosition)
    {
        modifyAmount = amount;
        amountRemaining += amount;

        if (PowerModified != null)
        {
            PowerModified(amount, startPosition);
        }
    }

    public void StartUpdateDisplayedPower()
    {
        unityTaskScheduler.Update += UpdateDisplayedPower;
    }

    /// <summary>
    /// Unhooks itself once nothing is pending or the remainder has crossed zero in the current
    /// direction. Each frame adds modifyAmount × deltaTime / modifyTime, truncated and clamped to
    /// at least 1 and at most the remainder. Example: 300 at deltaTime 0.02 gives 6 per frame,
    /// about 50 frames. 20 at the same rate gives 0.4, which becomes 1 per frame over 20 frames.
    /// </summary>
    public void UpdateDisplayedPower(object sender, EventArgs args)
    {
        if (modifyAmount == 0 || (modifyAmount > 0f && amountRemaining <= 0f) || (modifyAmount < 0f && amountRemaining >= 0f))
        {
            unityTaskScheduler.Update -= UpdateDisplayedPower;
            modifyAmount = 0;
            return;
        }

        int modifyThisFrame = 0;
        if (modifyAmount > 0)
        {
            modifyThisFrame = (int)Mathf.Clamp((int)(modifyAmount / (modifyTime / Time.deltaTime)), 1, amountRemaining);
        }
        else
        {
            // Mirror of the positive case: the step lies between the negative remainder and -1.
            modifyThisFrame = (int)Mathf.Clamp((int)(modifyAmount / (modifyTime / Time.deltaTime)), amountRemaining, -1.0f);
        }
        amountRemaining -= modifyThisFrame;
        DisplayedPower += modifyThisFrame;
    }

    /// <summary>
    /// A non-empty queue pauses the resync timer. Once the queue empties and the values differ, the
    /// full eight seconds start over.
    /// </summary>
    void OnPriorityQueuePriorityCountChanged(int priority, int count)
    {
        if (!feedbackPriorityQueue.IsPriorityQueueEmpty())
        {
            unityTaskScheduler.Update -= UpdateResyncTimer;
            return;
        }

        if (ServerPower != DisplayedPower)
        {
            resyncTimer = resyncDuration;
            unityTaskScheduler.Update -= UpdateResyncTimer;
            unityTaskScheduler.Update += UpdateResyncTimer;
        }
    }

    float resyncTimer;
    /// <summary>
    /// Counts down by frame time and unhooks itself at zero. If the values have converged by then,
    /// it does nothing more.
    /// </summary>
    public void UpdateResyncTimer(object sender, EventArgs args)
    {
        resyncTimer -= Time.deltaTime;

        if (resyncTimer <= 0)
        {
            unityTaskScheduler.Update -= UpdateResyncTimer;
            if (ServerPower == DisplayedPower)
            {
                return;
            }

			if (!EnvironmentActionUtility.EnvironmentBasedAction(() =>
			{
				// The notification carries the difference, for example server 150 and displayed
				// 120 gives 30.
				panelViewService.NotificationQueue.EnqueueNotificationModel(new PowerAdjustNotificationModel((ServerPower - DisplayedPower)), 0f);
			}))
            {
				DisplayedPower = ServerPower;
			}
        }
    }

    /// <summary>
    /// The field initializer runs before the constructor, so the ID is ready when Initialize
    /// requests the entry.
    /// </summary>
    GameShared.DataID powerDID = GameShared.DataID.GetOrCreate("driven_Power");
    PropertyModelEntry powerEntry;

    /// <summary>
    /// Unhooks the queue handler and both per-frame handlers, so a disposed model stops changing
    /// DisplayedPower.
    /// </summary>
    public void Dispose()
    {
        try
        {
            feedbackPriorityQueue.PriorityQueuePriorityCountChanged -= OnPriorityQueuePriorityCountChanged;
            unityTaskScheduler.Update -= UpdateResyncTimer;
            unityTaskScheduler.Update -= UpdateDisplayedPower;
        }
        catch // don't worry it doesn't exist
        { }
    }
}
