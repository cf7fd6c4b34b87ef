using System;
using System.Collections;
using GameShared;
using Turbine.ComponentModel;
using GameClient;
using UnityEngine;

using Turbine;
using Turbine.Threading.Tasks;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace Assets.Scripts.UI.Activities
{
	/// <summary>
	/// Card for a single activity, showing its splash images and a countdown that is recomputed at
	/// most once per second.
	/// </summary>
	public class ActivityView : PanelView, IInitializable
	{
		private ActivitySchedulerServiceClient.ScheduledActivity activity;
		private ActivitySchedulerServiceClient.ScheduledActivity cachedActivityDuringInactivity;
		private bool countdownActive;
		private Texture2D generatedScreenImage;
		private Texture2D generatedSubjectImage;
		private DateTime nextUpdate;
		private ICommand openActivityDetailCommand;
		private int remainingActivityTime;
		private int startsInTime;
		private IUnityTaskScheduler taskScheduler;

		public ActivitySchedulerServiceClient.ScheduledActivity Activity
		{
			get
			{
				return activity;
			}
			set
			{
				// OnActivityChange runs only when the value actually changes, but the countdown is
				// restarted on every non-null assignment.
				SetProperty(ref activity, value, "Activity", OnActivityChange);

				// Activate coundown timer, if a non-null activity is supplied
				if (value != null)
				{
					countdownActive = true;
					nextUpdate = DateTimeService.Current.UtcNow;
				}
			}
		}

		public Texture2D GeneratedSubjectImage
		{
			get
			{
				return generatedSubjectImage;
			}
			set
			{
				SetProperty(ref generatedSubjectImage, value);
			}
		}

		public Texture2D GeneratedScreenImage
		{
			get
			{
				return generatedScreenImage;
			}
			set
			{
				SetProperty(ref generatedScreenImage, value);
			}
		}

		public int RemainingActivityTime
		{
			get
			{
				return remainingActivityTime;
			}
			set
			{
				SetProperty(ref remainingActivityTime, value);
			}
		}

		public int StartsInTime
		{
			get
			{
				return startsInTime;
			}
			set
			{
				SetProperty(ref startsInTime, value);
			}
		}

		public ICommand OpenActivityDetailCommand
		{
			get
			{
				if (openActivityDetailCommand == null)
					openActivityDetailCommand = new RelayCommand(arg => OpenActivityDetail());
				return openActivityDetailCommand;
			}
		}

		public void Initialize(object arg, object panelType)
		{
			cachedActivityDuringInactivity = null;
			Activity = arg as ActivitySchedulerServiceClient.ScheduledActivity;
		}

		private void OnActivityChange()
		{
			taskScheduler.StartCoroutine(FetchImagesCoroutine);
		}

		private IEnumerator FetchImagesCoroutine()
		{
			// The activity is captured before the yield, so a change made during the wait can be
			// detected and this run abandoned.
			var currentActivity = Activity;
			yield return null;

			// Defer our image load until the end of the frame.
			if (currentActivity == null)
			{
				// Images are cleared only if the activity is still null after the wait, so a quick
				// re-set does not flash empty.
				if (Activity == null)
				{
					DestroyCurrentImages();
				}
				yield break;
			}

			if (currentActivity != Activity)
				yield break;

			DestroyCurrentImages();

			ActivityUtils.BeginLoadingTextureFromUrl(currentActivity.SplashScreenUrl, ActivityUtils.SplashScreenWidth, ActivityUtils.SplashScreenHeight, ActivityUtils.GetSolidTextureFormat()).Then(tex =>
			{
				GeneratedScreenImage = tex;
			});

			ActivityUtils.BeginLoadingTextureFromUrl(currentActivity.SplashSubjectUrl, ActivityUtils.SplashSubjectWidth, ActivityUtils.SplashSubjectHeight, ActivityUtils.GetTransparentTextureFormat()).Then(tex =>
			{
				GeneratedSubjectImage = tex;
			});

			yield return null; // Let images gets loaded, and bound, before forcing a cleanup
			ActivityUtils.BeginGarbageCleanup();
		}

		public void Awake()
		{
			taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
		}

		private void DestroyCurrentImages()
		{
			if (GeneratedScreenImage != null)
			{
				var SplashScreen = GeneratedScreenImage;
				GeneratedScreenImage = null;
				Destroy(SplashScreen);
			}
			if (GeneratedSubjectImage != null)
			{
				var SplashScreenSubject = GeneratedSubjectImage;
				GeneratedSubjectImage = null;
				Destroy(SplashScreenSubject);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			DestroyCurrentImages();
		}

		void OnDisable()
		{
			// The activity is set to null while disabled to free the images; it is restored on
			// enable unless something else was assigned meanwhile.
			cachedActivityDuringInactivity = Activity;
			Activity = null;
		}

		void OnEnable()
		{
			if (Activity == null)
			{
				Activity = cachedActivityDuringInactivity;
			}
		}

		void Update()
		{
			//If the countdown timer is not active (ie it is a blank card)
			//And we are not over 1 second since last update
			//Then don't update
			if (!countdownActive)
				return;

			var now = DateTimeService.Current.UtcNow;
			if (nextUpdate > now)
				return;

			//If activity ends then set values to zero & disable countdown
			//Warning: if Activity set to null outside of an update, there may be issues due to the logic needed to account for a deliberate lack of activity
			if (Activity == null || now > Activity.EndTime)
			{
				// A value of -1 marks an ended or missing activity, which sets it apart from 0 for
				// a countdown that has not started.
				RemainingActivityTime = -1;
				StartsInTime = 0;
				countdownActive = false;
				return;
			}

			// Steps forward from the previous tick rather than from now, so ticks stay aligned to
			// whole seconds after the first.
			nextUpdate += TimeSpan.FromSeconds(1);

			if (now < Activity.StartTime) //if Activity hasn't start yet
			{
				var timeSpan = Activity.StartTime - now; //get time until event starts
				// Rounds up so the display shows 1 instead of 0 while under a second remains, e.g.
				// 0.3 s shows 1.
				StartsInTime = (int)Math.Max(0, Math.Ceiling(timeSpan.TotalSeconds));
				RemainingActivityTime = 0;
				return;
			}

			//If we passed start, but haven't expired set values appropriately
			var remainingActivityTime = Activity.EndTime - now; //get time until event expires;
			StartsInTime = 0;
			RemainingActivityTime = (int)Math.Max(0, Math.Ceiling(remainingActivityTime.TotalSeconds));
			return;
		}

		public void OpenActivityDetail()
		{
			var activityDetailPanelOptions = new PanelOptions();
			activityDetailPanelOptions.panelType = PanelType.ActivityDetailPanel;
			activityDetailPanelOptions.ModelInitArg = Activity;
			PanelViewService.Current.PanelViewStack.PushPanelDeferred(activityDetailPanelOptions);
		}
	}
}
