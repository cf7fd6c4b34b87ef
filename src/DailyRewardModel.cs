/*
 * Keeps client-side state for the daily consecutive reward track and drives its UI. A refresh
 * fetches rewards from the service and, on the Unity scheduler, copies the cooldown, the claimable
 * flag and the 1-based day position into bindable properties. It then rebuilds the list of day
 * entries, schedules a local push notification and may auto-open the daily rewards panel once.
 * Claiming goes through ClaimConsecutiveCommand; the result shows the reward, expires inventory
 * bag caches, advances the day and starts a one-second polling coroutine that refetches once the
 * cooldown passes. Cumulative rewards have matching properties and a fetch helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DailyRewardServiceClient;
using GameClient;
using GameClient.PushNotifications;
using GameShared;
using ServiceClients.Shared;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;

[Service]
public class DailyRewardModel : NotificationObject
{
	public static DailyRewardModel Current => ServiceProviderExtensions.GetRequiredService<DailyRewardModel>(ServiceProvider.Current);

	private DailyRewardsService service;
	private Turbine.Logging.ILogger Log;
	private IUnityTaskScheduler unityScheduler;
	/// <summary>
	/// Set once the panel has been auto-opened, has been found already open, or a claim has
	/// started; after that ShouldPushTavernPanel never pushes the panel again for this instance.
	/// </summary>
	private bool hasShownPanel = false;

	// Consecutive properties
	private TimeSpan nextAvailableConsecutiveTime = TimeSpan.Zero;
	public TimeSpan NextAvailableConsecutiveTime
	{
		get { return nextAvailableConsecutiveTime; }
		set { SetProperty(ref nextAvailableConsecutiveTime, value); }
	}

	private DailyRewardModelEntry nextClaimableConsecutiveReward;
	public DailyRewardModelEntry NextClaimableConsecutiveReward
	{
		get { return nextClaimableConsecutiveReward; }
		set { SetProperty(ref nextClaimableConsecutiveReward, value); }
	}

	private NotifyList<DailyRewardModelEntry> consecutiveRewardsList;
	public NotifyList<DailyRewardModelEntry> ConsecutiveRewardsList
	{
		get { return consecutiveRewardsList; }
		set { SetProperty(ref consecutiveRewardsList, value); }
	}

	private int currentConsecutiveDayToClaim;
	public int CurrentConsecutiveDayToClaim
	{
		get { return currentConsecutiveDayToClaim; }
		set { SetProperty(ref currentConsecutiveDayToClaim, value); }
	}

	private bool isConsecutiveClaimable;
	public bool IsConsecutiveClaimable
	{
		get { return isConsecutiveClaimable; }
		set {
			SetProperty(ref isConsecutiveClaimable, value);
			// Re-evaluates the command's can-execute, which reads this flag, so bound buttons
			// follow the claimable state.
			ClaimConsecutiveCommand.SafeUpdate();
		}
	}

	// Cumulative properties

	private TimeSpan nextAvailableCumulativeTime = TimeSpan.Zero;
	public TimeSpan NextAvailableCumulativeTime
	{
		get { return nextAvailableCumulativeTime; }
		set { SetProperty(ref nextAvailableCumulativeTime, value); }
	}

	private RewardListing nextClaimableCumulativeReward;
	public RewardListing NextClaimableCumulativeReward
	{
		get { return nextClaimableCumulativeReward; }
		set { SetProperty(ref nextClaimableCumulativeReward, value); }
	}

	private int numberOfDayToCollectCumulative;
	public int NumberOfDayToCollectCumulative
	{
		get { return numberOfDayToCollectCumulative; }
		set { SetProperty(ref numberOfDayToCollectCumulative, value); }
	}

	private NotifyList<RewardListing> currentCumulativeRewards;
	public NotifyList<RewardListing> CurrentCumulativeRewards
	{
		get { return currentCumulativeRewards; }
		set { SetProperty(ref currentCumulativeRewards, value); }
	}


	private int offset;

	public int Offset
	{
		get { return offset; }
		set { SetProperty(ref offset, value); }
	}


	private ICommand claimConsecutiveCommand;

	/// <summary>
	/// Created lazily on first read; executing it claims the current day, and it is enabled only
	/// while IsConsecutiveClaimable is true.
	/// </summary>
	public ICommand ClaimConsecutiveCommand {
		get {
			if (claimConsecutiveCommand == null)
			{
				claimConsecutiveCommand = new PromiseCommand(
					arg => ClaimConsecutive(),
					arg => IsConsecutiveClaimable
				);
			}

			return claimConsecutiveCommand;
		}
	}

	/// <summary>
	/// True only when a building model exists and its highest-level tavern entry has a level above
	/// 0; a missing model or entry counts as not built.
	/// </summary>
	public bool IsTavernBuilt
	{
		get
		{
			var buildingModel = BuildingModel.Current;

			if (buildingModel == null)
			{
				return false;
			}

			var tavern = buildingModel.GetHighestLevelModelEntryForBuildingDID(ReservedDataID.Tavern);

			if (tavern == null)
			{
				return false;
			}

			return tavern.Level > 0;
		}
	}

	public DailyRewardModel(DailyRewardsService dailyRewardsService, ILogManager logManager, IUnityTaskScheduler unityTaskScheduler)
	{
		service = dailyRewardsService;
		Log = logManager.GetLogger<DailyRewardModel>();
		unityScheduler = unityTaskScheduler;
	}


	public IPromise UpdateRewardsDeferred()
	{
		var consecutive = GetConsecutiveRewardsDeferred();

		return Deferred.WhenAll(consecutive);
	}

	private IPromise GetConsecutiveRewardsDeferred()
	{
		// The response is applied on the Unity scheduler because applying it sets bindable
		// properties and opens panels; errors are only logged.
		return service.GetConsecutiveRewardsDeferred()
			.Then(unityScheduler, (response) =>
			{
				UpdateConsecutiveFromResponse(response);
			})
			.Catch((ex) => {
				Log.Error("Failed calling GetConsecutiveRewardsDeferred: {0}", ex);
			});
	}

	private IPromise GetCumulativeRewardsDeferred()
	{
		return service.GetCumulativeRewardsDeferred(16, 16)
			.Then(unityScheduler, (response) =>
			{
				UpdateCumulativeFromResponse(response);
			})
			.Catch((ex) => {
				Log.Error("Failed calling GetCumulativeRewardsDeferred: {0}", ex);
			});
	}

	/// <summary>
	/// Treats response.Position as the 1-based day to claim: with Position 3, the next reward is
	/// ConsecutiveRewardsList[2].
	/// </summary>
	private void UpdateConsecutiveFromResponse(GetConsecutiveRewardsResponse response)
	{
		// Until the tavern exists, listens for building updates so that a change to IsTavernBuilt
		// is raised once it is built.
		if (!IsTavernBuilt)
		{
			BuildingModel.Current.BuildingModelUpdated += BuildingModel_BuildingModelUpdated;
		}

		NextAvailableConsecutiveTime = GetTimeRemaining(response.ClaimCooldown);
		IsConsecutiveClaimable = response.Claimable;
		CurrentConsecutiveDayToClaim = response.Position;

		ConsecutiveRewardsList = CreateModelEntriesFromResponse(ConsecutiveRewardsList, CurrentConsecutiveDayToClaim, response.Rewards);
		NextClaimableConsecutiveReward = ConsecutiveRewardsList[response.Position - 1];

		if (!IsConsecutiveClaimable)
		{
			ScheduleNotification(response.ClaimCooldown);
		}

		if (ShouldPushTavernPanel())
		{
			// If another feedback panel is up, the push waits until FeedbackStack reports no
			// panel, and the method returns without logging the success trace.
			if (PanelViewService.Current.FeedbackStack.CurrentPanelType != PanelType.None) // another panel is showing
			{
				PanelViewService.Current.FeedbackStack.PropertyChanged += FeedbackStack_PropertyChanged;
				return;
			}
			else
			{
				ShowTavernPanel();
			}
		}

		Log.Trace("Successfully updated consecutive rewards");
	}

	private void UpdateCumulativeFromResponse(GetCumulativeRewardsResponse response)
	{
		NextAvailableCumulativeTime = GetTimeRemaining(response.ClaimCooldown);
		NumberOfDayToCollectCumulative = response.Position;
		// Position is read directly as an index into response.Rewards, so it must be below
		// Rewards.Count.
		NextClaimableCumulativeReward = response.Rewards[response.Position];

		CurrentCumulativeRewards = new NotifyList<RewardListing>(response.Rewards);

		Log.Trace("Updated cumulative rewards");
	}

	private void ClaimCumulative()
	{

	}

	/// <summary>
	/// Unsubscribes itself on the first update that finds the tavern built, so the change is raised
	/// only once.
	/// </summary>
	void BuildingModel_BuildingModelUpdated()
	{
		if (IsTavernBuilt)
		{
			RaisePropertyChanged("IsTavernBuilt");
			BuildingModel.Current.BuildingModelUpdated -= BuildingModel_BuildingModelUpdated;
		}
	}

	/// <summary>
	/// A day below 1 means no response has set the position yet; an already-resolved promise is
	/// returned so the command completes without calling the service.
	/// </summary>
	private IPromise ClaimConsecutive()
	{
		if (CurrentConsecutiveDayToClaim < 1)
		{
			Log.Error("Error trying to claim consecutive, can not collect a day below 1! Was it set?");
			return Promise.Success;
		}

		// Prevents a later refresh from auto-opening the panel once the player has claimed.
		hasShownPanel = true;

		return service.ClaimConsecutiveRewardsDeferred(CurrentConsecutiveDayToClaim)
			.Then(unityScheduler, response =>
			{
				OnClaimedConsecutive(response);
			})
			.Catch(ex => {
				Log.Error("Failed calling ClaimConsecutiveRewardsDeferred {0}", ex);
			});
	}

	/// <summary>
	/// Cancels every pending consecutive reward notification and schedules one new one; does
	/// nothing on platforms without notification support.
	/// </summary>
	public void ScheduleNotification(DateTime triggerDate)
	{
		if(NotificationService.Current.IsSupported)
		{
			if(NotificationService.Current.LocalCoordinator == null)
			{
				Log.Error("Can't schedule notification! Couldn't failed to get AbstractLocalPushNotificationCoordinator from service!");
				return;
			}

			var oldNotifications = NotificationService.Current.LocalCoordinator.GetNotificationsOfType<DailyRewardConsecutivePushNotification>().ToList();
			foreach(DailyRewardConsecutivePushNotification notif in oldNotifications)
			{
				NotificationService.Current.LocalCoordinator.Cancel(notif);
			}

			// The default trigger is 22 hours from now in local time, and it is kept whenever the
			// rollover falls at or before that.
			DateTime valueToTrigger = DateTimeService.Current.UtcNow.ToLocalTime().AddHours((22));
			DateTime serverTimeRolloverTime = triggerDate.ToLocalTime();

			// A later rollover moves the trigger just past it by a per-player delay: a hash of
			// -12345 gives |-345| + 600 = 945 seconds, and the possible range is 600 to 3599
			// seconds.
			if(serverTimeRolloverTime > valueToTrigger)
			{
				Guid playerID = ServiceProviderExtensions.GetRequiredService<IAccountService>(ServiceProvider.Current).PlayerId.Value;
				int factor = Math.Abs(playerID.GetHashCode() % 3000) + 600; // 10-60 minute window after the rollover
				valueToTrigger = serverTimeRolloverTime.AddSeconds(factor);
			}

			NotificationService.Current.LocalCoordinator.Schedule(new DailyRewardConsecutivePushNotification(valueToTrigger));
		}
	}

	/// <summary>
	/// Applies a successful claim: shows the reward popup, expires bag caches for the granted
	/// items, then advances local state without waiting for a new fetch.
	/// </summary>
	private void OnClaimedConsecutive(ClaimConsecutiveRewardsResponse response)
	{
		if(response == null)
		{
			Log.Error("OnClaimedConsecutive response is null!");
			return;
		}

		AnalyticEventUtils.ClaimDailyReward(CurrentConsecutiveDayToClaim, response.Rewards, ClaimDailyReward.RewardType.Consecutive);
		ShowRewards(response.Rewards);
		UpdateInventory(response.Rewards.Items);

		NextAvailableConsecutiveTime = GetTimeRemaining(response.ClaimCooldown);
		IsConsecutiveClaimable = false;
		// Every entry is given the new count so it can recompute WasIClaimed and IsNextReward.
		CurrentConsecutiveDayToClaim++;
		for (int i = 0; i < ConsecutiveRewardsList.Count; i++)
		{
			ConsecutiveRewardsList[i].UpdateClaimStatus(CurrentConsecutiveDayToClaim);
		}
		ClaimConsecutiveCommand.SafeUpdate();
		// Any exception from this lookup is discarded, leaving the previous
		// NextClaimableConsecutiveReward in place.
		try
		{
			NextClaimableConsecutiveReward = ConsecutiveRewardsList[CurrentConsecutiveDayToClaim - 1];
		}
		catch
		{
		}

		// update notification
		ScheduleNotification(response.ClaimCooldown);
		// Polls until the new cooldown ends, then refetches so the reward can become claimable
		// again.
		unityScheduler.StartCoroutine(() => UpdateRewardAfterTime(response.ClaimCooldown));
	}

	/// <summary>
	/// Checks once a second against DateTimeService time rather than waiting the whole span, and
	/// stops after issuing a single fetch.
	/// </summary>
	private IEnumerator UpdateRewardAfterTime(DateTime consecutiveCooldown)
	{
		while (true)
		{
			yield return new WaitForSeconds(1.0f);

			if (DateTimeService.Current.UtcNow >= consecutiveCooldown)
			{
				GetConsecutiveRewardsDeferred().Then(() =>
				{
					Log.Info("Updated Consecutive rewards from timer");
				});
				yield break;
			}
		}
	}

	#region Helpers

	/// <summary>
	/// Reuses the passed list instance when there is one, clearing it first; otherwise it creates a
	/// new list. Each entry gets dayCount and a 1-based day from its index, so response index 0
	/// becomes day 1.
	/// </summary>
	public NotifyList<DailyRewardModelEntry> CreateModelEntriesFromResponse(NotifyList<DailyRewardModelEntry> list, int dayCount, List<RewardListing> response)
	{
		if (list == null)
		{
			list = new NotifyList<DailyRewardModelEntry>();
		}
		else
		{
			list.Clear();
		}

		for (int i = 0; i < response.Count; i++)
		{
			list.Add(new DailyRewardModelEntry(dayCount, i, response[i]));
		}

		return list;
	}

	/// <summary>
	/// Runs on every FeedbackStack property change, but only a change of CurrentPanelType to None
	/// unsubscribes and opens the panel, so the deferred push happens once.
	/// </summary>
	void FeedbackStack_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "CurrentPanelType" && ((PanelViewStack)sender).CurrentPanelType == PanelType.None)
		{
			PanelViewService.Current.FeedbackStack.PropertyChanged -= FeedbackStack_PropertyChanged;
			ShowTavernPanel();
		}
	}

	private void ShowTavernPanel()
	{
		PanelOptions options = new PanelOptions();
		options.panelType = PanelType.DailyRewards;
		PanelViewService.Current.PanelViewStack.PushPanelDeferred(options);
	}

	private void ShowRewards(RewardListing rewards)
	{
		PanelOptions options = new PanelOptions();
		options.panelType = PanelType.DailyRewardNotification;
		options.ModelInitArg = new DailyRewardNotificationModel(rewards.Items);

		PanelViewService.Current.NotificationQueue.EnqueuePanel(options, FeedbackPriority.RewardMedium);
	}

	/// <summary>
	/// Collects the distinct default bag of each granted item, so each bag cache is expired once
	/// even when several items share a bag; a null or empty list does nothing.
	/// </summary>
	public void UpdateInventory(List<ServiceClients.Shared.Item> items)
	{
		if (items == null || items.Count <= 0)
			return; // do nothing

		// Get DefaultBags

		HashSet<DataID> bagsDIDsList = new HashSet<DataID>();

		var itemTable = StaticDataProvider.Get<ItemTable>();

		foreach (var item in items)
		{
			var bagDID = itemTable.Get(item.Def).DefaultBag;

			bagsDIDsList.Add(bagDID);
		}

		// expire bag caches with default bags

		foreach (var bagDID in bagsDIDsList)
		{
			ServiceProviderExtensions.GetRequiredService<InventoryCache>(ServiceProvider.Current).ExpireBagCache(bagDID);
		}
	}

	/// <summary>
	/// Returns true at most once per instance. It needs a built tavern and a claimable reward, and
	/// an already-open daily rewards panel marks the panel as shown without pushing it.
	/// </summary>
	private bool ShouldPushTavernPanel()
	{
		if (!IsTavernBuilt)
		{
			return false;
		}

		if (!IsConsecutiveClaimable)
		{
			return false;
		}

		if (PanelViewService.Current.GetShowingPanel(PanelType.DailyRewards) != null)
		{
			hasShownPanel = true;
			return false;
		}

		if (hasShownPanel)
		{
			return false;
		}
		else
		{
			hasShownPanel = true;
			return true;
		}
	}

	/// <summary>
	/// Clamps past times to zero: a cooldown at 10:00 with DateTimeService UtcNow at 10:05 gives -5
	/// minutes, which is returned as TimeSpan.Zero.
	/// </summary>
	public static TimeSpan GetTimeRemaining(DateTime futureTime)
	{
		var remainingTime = futureTime - DateTimeService.Current.UtcNow;

		if (remainingTime.Ticks < 0)
		{
			remainingTime = TimeSpan.Zero;
		}

		return remainingTime;
	}

	#endregion
}
