/*
 * Drives an activity button from the first activity in the model's activity-panel list: it tracks
 * that activity, loads its icon from a URL and runs a once-per-second countdown of seconds
 * remaining. Awake subscribes to the list and picks the initial top activity, and each change of
 * TopActivity restarts icon loading and resets the timer. The button's game object stays hidden
 * until a texture for the current activity has loaded. OnDestroy unsubscribes, frees the texture
 * and stops the timer, and pressing the button pushes the activity display panel.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Assets.Scripts.Services;
using Assets.Scripts.UI.Activities;
using GameClient;
using GameShared;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class PlaceholderActivityButtonHandler : NotificationMonoBehaviour
{
    private ActivitiesModel activitiesModel;

    [SerializeField]
    private RawImage buttonImage;

    private Turbine.Logging.ILogger logger;
    private Turbine.Threading.Tasks.IUnityTaskScheduler taskScheduler;

    private ActivitySchedulerServiceClient.ScheduledActivity topActivity;
    public ActivitySchedulerServiceClient.ScheduledActivity TopActivity
    {
        get { return topActivity; }
        private set
        {
            SetProperty(ref topActivity, value, "TopActivity", new Action(TopActivity_Changed));
        }
    }

    private int timeRemaining;
    private bool timerActive;

    private void TopActivity_Changed()
    {
        // Each change starts a new fetch coroutine; older ones notice the mismatch and either stop
        // or discard their texture.
        taskScheduler.StartCoroutine(FetchButtonIconCoroutine);

        TimeRemaining = 0;
        // Going from false to true starts UpdateTime; if it was already true, no second loop
        // starts and the running loop picks up the new activity.
        TimerActive = TopActivity != null;
    }

    public int TimeRemaining
    {
        get { return timeRemaining; }
        set { SetProperty(ref timeRemaining, value, "TimeRemaining"); }
    }

    public bool TimerActive
    {
        get { return timerActive; }
        // The coroutine starts only when SetProperty reports a change and the new value is true,
        // which keeps a single UpdateTime loop running.
        set { if (SetProperty(ref timerActive, value, "TimerActive") && TimerActive) { taskScheduler.StartCoroutine(UpdateTime); } }
    }

    public void ActivitiesButtonPushed()
    {
        IPromise<GameClient.PanelView> pushPanelPromise = ServiceProvider.Current.GetRequiredService<PanelViewService>()
                                                                       .PanelViewStack.PushPanelDeferred(new PanelOptions()
                                                                                                         {
                                                                                                             panelType = PanelType.ActivityDisplayPanel
                                                                                                         });

        // The success callback is empty; the promise is observed only so that a failure gets
        // logged.
        pushPanelPromise.Then(taskScheduler, panelView => { }, exception => { logger.Error("Exception when generating panel view: {0}", exception); });
    }

    private void Awake()
    {
        taskScheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();
        activitiesModel = ServiceProvider.Current.GetRequiredService<ActivitiesModel>();
        logger = Turbine.Logging.LogManager.GetLogger(GetType().FullName);

        // The indexer expects the activity-panel tag to be present in the map here, while
        // OnDestroy uses TryGetValue instead.
        var activitiesNotifyList = activitiesModel.VisibilityTagsToActivities[ActivitySchedulerServiceClient.ScheduledActivity.KnownDisplayTags.activityPanel];
        activitiesNotifyList.CollectionChanged += ActivityPanelActivities_CollectionChanged;
        if (activitiesNotifyList.Count > 0)
        {
            TopActivity = activitiesNotifyList[0];
        }
    }

    private void ActivityPanelActivities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
    {
        var activitiesNotifyList = (Turbine.Collections.NotifyList<ActivitySchedulerServiceClient.ScheduledActivity>)sender;
        // Any collection change re-reads index 0, so an emptied list sets TopActivity to null.
        TopActivity = activitiesNotifyList.Count > 0 ? activitiesNotifyList[0] : null;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (activitiesModel != null)
        {
            Turbine.Collections.NotifyList<ActivitySchedulerServiceClient.ScheduledActivity> list;
            var activitiesListFound = activitiesModel.VisibilityTagsToActivities.TryGetValue(ActivitySchedulerServiceClient.ScheduledActivity.KnownDisplayTags.activityPanel, out list);
            if (activitiesListFound)
            {
                list.CollectionChanged -= ActivityPanelActivities_CollectionChanged;
            }
        }

        DestroyCurrentImages();
        // Turning this off makes the UpdateTime loop exit at its next check.
        if (TimerActive)
        {
            TimerActive = false;
        }
    }

    private void OnEnable()
    {
        // Hides the button if no icon has loaded yet, so an empty image is not shown on re-enable.
        if (buttonImage.texture == null)
        {
            gameObject.SetActive(false);
        }
    }

    private IEnumerator FetchButtonIconCoroutine()
    {
        // We never want to see a placeholder.
        gameObject.SetActive(false);

        if (TopActivity == null)
        {
            // Either our local list has cleared, or the last time we attempted to fetch, there were no activities.
            yield break;
        }

        // Captured so later checks can tell whether TopActivity was replaced while this coroutine
        // waited.
        var activity = TopActivity;

        if (string.IsNullOrEmpty(activity.Icon))
        {
            logger.Error("We received an activity to be displayed with no icon! Activity ID: [{0}]", activity.ActivityId);
            yield break;
        }

        // Wait a frame, in case this very quickly changes.
        yield return null;
        var newestActivity = TopActivity;
        if (newestActivity != activity)
        {
            yield break;
        }

        DestroyCurrentImages();

        var iconUrl = activity.Icon;
        ActivityUtils.BeginLoadingTextureFromUrl(iconUrl, ActivityUtils.IconWidth, ActivityUtils.IconHeight, ActivityUtils.GetSolidTextureFormat())
                     .Then(taskScheduler, tex =>
                           {
                               // The load is asynchronous; a texture that arrives after the top
                               // activity has changed is destroyed instead of shown.
                               if (TopActivity != activity)
                               {
                                   Destroy(tex);
                                   return;
                               }
                               // Clears any image set since the load began before assigning the
                               // new one.
                               DestroyCurrentImages();
                               buttonImage.texture = tex;
                               gameObject.SetActive(true);
                           })
                     .Catch(exception =>
                            {
                                logger.Error("Failed to change button icon for activity button: {0}", exception);
                            });

        // Wait a frame, in case a texture just became available.
        yield return null;
        ActivityUtils.BeginGarbageCleanup();
    }

    private void DestroyCurrentImages()
    {
        var oldTexture = buttonImage.texture;
        // The field is cleared before destroying, so the image never refers to a destroyed
        // texture.
        buttonImage.texture = null;
        if (oldTexture != null)
        {
            Destroy(oldTexture);
        }
    }

    private IEnumerator UpdateTime()
    {
        while (TimerActive)
        {
            var utcNow = DateTimeService.Current.UtcNow;

            // The loop ends once there is no activity or its end time has passed; setting
            // TimerActive to false also makes the while test fail on its own.
            if (TopActivity == null || TopActivity.EndTime < utcNow)
            {
                TimerActive = false;
                break;
            }

            // Before the start time, TimeRemaining is left unchanged (0 after a change). After it,
            // an end 90.6 seconds away gives 90, because the cast truncates.
            if (TopActivity.StartTime < utcNow)
            {
                TimeRemaining = (int)(TopActivity.EndTime - utcNow).TotalSeconds;
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    private const ActivitySchedulerServiceClient.ScheduledActivity.KnownDisplayTags RelevantTag =
        ActivitySchedulerServiceClient.ScheduledActivity.KnownDisplayTags.activityPanel;
}
