/*
 * Keeps a client-side copy of scheduled activities from the activity scheduler service, split into
 * one list per display tag and sorted by SortOrder, plus the subset running now. Refreshing only
 * sends a calendar request; results arrive through the ActivitiesUpdated event and are processed
 * on the Unity task scheduler. A coroutine checks every 45 seconds and each read of
 * CachedActivities checks too, but a request goes out only when 15 minutes have passed since the
 * last one or the next activity start or end time has arrived. Disposal unsubscribes, stops the
 * coroutine and empties the tag lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Bson;
using System.Collections;
using GameShared;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

using Turbine;
using Turbine.ComponentModel;
using Turbine.Collections;
using Turbine.Threading;
using Turbine.Threading.Tasks;

using ActivityEvent = ActivitySchedulerServiceClient.ScheduledActivity;
using ActivityEventList = Turbine.Collections.NotifyList<ActivitySchedulerServiceClient.ScheduledActivity>;
using Turbine.Logging;

namespace GameClient
{
    [Service]
    public class ActivitiesModel : DisposableNotificationObject
    {
        private const int RefreshIntervalInSeconds = 45;

        /// <summary>
        /// Longest gap between calendar requests while something keeps checking.
        /// </summary>
        readonly TimeSpan refreshCooldown = TimeSpan.FromMinutes(15);

        private ActivitySchedulerServiceClient.ActivitySchedulerService activityService;
        private IapService iapService;
        private DateTimeService dateTimeService;
        private ILogger logger;
        private IUnityTaskScheduler taskScheduler;
        private readonly NotifyDictionary<ActivityEvent.KnownDisplayTags, ActivityEventList> visibilityTagsToActivities = new NotifyDictionary<ActivityEvent.KnownDisplayTags, ActivityEventList>();
        private ReadOnlyCollection<ActivityEvent> activeCachedActivities = new ReadOnlyCollection<ActivityEvent>(new ActivityEvent[0]);
        private ReadOnlyCollection<ActivityEvent> cachedActivities = new ReadOnlyCollection<ActivityEvent>(new ActivityEvent[0]);
        private bool continueRefreshing = true;
        /// <summary>
        /// Starting at MinValue makes the first check send a request at once, since the gap to
        /// MinValue far exceeds 15 minutes.
        /// </summary>
        private DateTime lastRefresh = DateTime.MinValue;
        /// <summary>
        /// Earliest pending start of a future activity or end of a running one, plus a random
        /// delay; MaxValue means nothing is pending.
        /// </summary>
        private DateTime nextExpiringOrStartingActivityTime = DateTime.MaxValue;
        private bool isDisposing = false;

        public ActivitiesModel(ILogManager logManager, IUnityTaskScheduler taskScheduler, ActivitySchedulerServiceClient.ActivitySchedulerService activityService, DateTimeService dateTimeService, IapService iapService)
        {
            logger = logManager.GetLogger(GetType());
            this.taskScheduler = taskScheduler;
            this.activityService = activityService;
            this.dateTimeService = dateTimeService;
            this.iapService = iapService;
            // Every tag gets a list up front, so the indexer in the update handler never meets a
            // missing key.
            foreach(ActivityEvent.KnownDisplayTags tag in Enum.GetValues(typeof(ActivityEvent.KnownDisplayTags)).Cast<ActivityEvent.KnownDisplayTags>())
            {
                VisibilityTagsToActivities[tag] = new ActivityEventList();
            }
            activityService.ActivitiesUpdated += OnActivityServiceRetrievedUpdatedActivities;

            // No request is sent here; the first one comes from the coroutine after 45 seconds or
            // from the first read of CachedActivities.
            taskScheduler.StartCoroutine(RefreshCoroutine());
        }
        public NotifyDictionary<ActivityEvent.KnownDisplayTags, ActivityEventList> VisibilityTagsToActivities { get => visibilityTagsToActivities; }

        public ActivityEventList ActivityPanelActivities { get => VisibilityTagsToActivities[ActivityEvent.KnownDisplayTags.activityPanel]; }

        public ReadOnlyCollection<ActivityEvent> ActiveCachedActivities { get => activeCachedActivities; private set => SetProperty(ref activeCachedActivities, value, "ActiveCachedActivities"); }
        public ReadOnlyCollection<ActivityEvent> CachedActivities { 
            get {

                // During disposal reads return null without triggering a refresh.
                if(isDisposing)
                    return null;

                // Reading this property can send a calendar request as a side effect.
                AttemptRefresh();
                return cachedActivities;
            }
            private set => SetProperty(ref cachedActivities, value, "CachedActivities");
        }

        public static ActivitiesModel Current => ServiceProvider.Current.GetRequiredService<ActivitiesModel>();

        private void AttemptRefresh()
        {
            // Example: last refresh at 12:00 and next time 12:40; a check at 12:10 does nothing,
            // one at 12:16 refreshes because of the cooldown, and with no cooldown one at 12:40
            // would refresh because the time has arrived.
            if (nextExpiringOrStartingActivityTime <= dateTimeService.UtcNow || refreshCooldown < dateTimeService.UtcNow - lastRefresh)
            {
                RefreshCachedActivities();
            }
        }

        private void OnActivityServiceRetrievedUpdatedActivities(object sender, ActivitySchedulerServiceClient.ActivitiesUpdatedEventArgs activitiesUpdatedEventArgs)
        {
            // Work is queued on the task scheduler, and isDisposing is checked again when it runs
            // because disposal may happen between queueing and running.
            taskScheduler.QueueTask(() =>
            {
                if (isDisposing)
                    return;

                var cleanNextActivityUpdate = false;
                var now = dateTimeService.UtcNow;
                CachedActivities = new ReadOnlyCollection<ActivityEvent>(activitiesUpdatedEventArgs.Activities);
                foreach (var activityList in VisibilityTagsToActivities.Values)
                {
                    activityList.Clear();
                }
                var activeActivities = new List<ActivityEvent>();
                // A pending time still in the future is kept, so the search below can only lower
                // it.
                if (nextExpiringOrStartingActivityTime <= now) // unset if it's expired
                    nextExpiringOrStartingActivityTime = DateTime.MaxValue;
                foreach (var scheduledEvent in CachedActivities)
                {
                    foreach (var visibilityTag in scheduledEvent.DisplayTags)
                    {
                        VisibilityTagsToActivities[visibilityTag].Add(scheduledEvent);
                    }
                    // Example at 12:00: an activity running until 12:30 proposes 12:30 and one
                    // starting at 12:10 proposes 12:10; the earlier wins, giving 12:10 before the
                    // delay is added.
                    if ((now >= scheduledEvent.StartTime && now < scheduledEvent.EndTime)) // if event has started
                    {
                        if (scheduledEvent.EndTime < nextExpiringOrStartingActivityTime)
                        {
                            nextExpiringOrStartingActivityTime = scheduledEvent.EndTime;
                            cleanNextActivityUpdate = true;
                        }
                        activeActivities.Add(scheduledEvent);
                    }
                    else if (now < scheduledEvent.StartTime && scheduledEvent.StartTime < nextExpiringOrStartingActivityTime)
                    {
                        nextExpiringOrStartingActivityTime = scheduledEvent.StartTime;
                        cleanNextActivityUpdate = true;
                    }
                }
                if (cleanNextActivityUpdate)
                {
                    // Adds between 0 and 5 minutes; a NextDouble of 0.5 gives 2.5 minutes, so
                    // 12:10 becomes 12:12:30.
                    var rand = new System.Random();
                    nextExpiringOrStartingActivityTime += TimeSpan.FromMinutes(5d * rand.NextDouble());
                }
                ActiveCachedActivities = new ReadOnlyCollection<ActivityEvent>(activeActivities);
                // we will sort all of the Display Lists in one hit so no need to do again per event.
                foreach (var activityList in VisibilityTagsToActivities.Values)
                {
                    // Sorted into an array first, then written back into the same list object, so
                    // holders of the list keep their reference and see the new order.
                    var sortedActivities = activityList.OrderByDescending(s => s.SortOrder).ToArray();
                    activityList.Clear();
                    activityList.AddRange(sortedActivities);
                }
                logger.Trace("Retrieved and cached updated activity info from the activity activityService.");
            });
        }

        public static bool CheckIfActivityIsAnOffer(ActivityEvent scheduledActivity)
        {
            return scheduledActivity.DisplayTags.Contains(ActivityEvent.KnownDisplayTags.offerPanel);
        }

        public void RefreshCachedActivities()
        {
            // Stamped before the request goes out, so further checks in the next 15 minutes stay
            // idle even before a reply arrives.
            lastRefresh = dateTimeService.UtcNow;
            // Clearing a time that has arrived keeps AttemptRefresh from firing on every check
            // until a reply sets a new time.
            if (nextExpiringOrStartingActivityTime <= dateTimeService.UtcNow)
            {
                nextExpiringOrStartingActivityTime = DateTime.MaxValue;
            }
            activityService.GetCalendarDeferred(iapService.StorePlatform);
        }

        protected override void OnDisposed()
        {
            // Set first so queued update work and CachedActivities reads stop before the state is
            // torn down.
            isDisposing = true;
            activityService.ActivitiesUpdated -= OnActivityServiceRetrievedUpdatedActivities;
            CachedActivities = null;
            continueRefreshing = false;
            VisibilityTagsToActivities.Clear();
            base.OnDisposed();
        }

        private IEnumerable RefreshCoroutine()
        {
            while (true)
            {
                // The first check happens only after one full interval, and after disposal the
                // loop ends at the next tick.
                yield return new WaitForSeconds(RefreshIntervalInSeconds);
                if (continueRefreshing)
                {
                    AttemptRefresh();
                }
                else
                {
                    break;
                }
            }
        }

    }
}
