/*
 * Represents one day on the consecutive reward track and derives its claim flags by comparing its
 * 1-based RewardDay with the current day to claim, which the model refreshes through
 * UpdateClaimStatus. With a day count of 3, days 1 and 2 report WasIClaimed, and day 3 reports
 * IsNextReward unless it is the last day.
 */
using GameClient;
using GameShared;
using ServiceClients.Shared;
using Turbine.ComponentModel;

public class DailyRewardModelEntry : NotificationObject
{
	private ItemTable itemTable;
	private LocalizationService locTable;

	private int concurrentDayCount;


	private DataID firstRewardID;
	public DataID FirstRewardID
	{
		get { return firstRewardID; }
		set { SetProperty(ref firstRewardID, value); }
	}


	private RewardListing reward;
	public RewardListing Reward
	{
		get { return reward; }
		set { SetProperty(ref reward, value); }
	}

	/// <summary>
	/// Any failure in the item or text lookup yields an empty name.
	/// </summary>
	public string FirstRewardName
	{
		get {
			try
			{
				var item = itemTable.Get(FirstRewardID);
				return locTable.Get(item.Name, true);
			}
			catch
			{
				return string.Empty;
			}
		}
	}

	public bool IsNextReward
	{
		get {

			if (IsLastDay)
			{
				return false;
			}

			if (RewardDay == concurrentDayCount)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	public bool IsLastDay
	{
		get
		{
			// Compares against the count of the shared model's list, so the final day is never
			// reported as the next reward.
			return DailyRewardModel.Current.ConsecutiveRewardsList.Count == RewardDay;
		}
	}

	public long FirstRewardQuantity
	{
		get {
			// Falls back from the first item to the first experience entry, and returns -1 when
			// neither exists.
			if(Reward.Items != null && Reward.Items.Count > 0)
			{
				return Reward.Items[0].Quantity;
			}
			else if(Reward.Experience != null && Reward.Experience.Count > 0)
			{
				return Reward.Experience[0].Quantity;
			}

			return -1;
		}
	}

	public bool WasIClaimed
	{
		get
		{
			return concurrentDayCount > RewardDay;
		}
	}

	private int rewardDay;
	public int RewardDay
	{
		get { return rewardDay; }
		set { SetProperty(ref rewardDay, value); }
	}

	public DailyRewardModelEntry(int dayCount, int index, RewardListing reward)
	{
		concurrentDayCount = dayCount;
		RewardDay = index + 1;
		Reward = reward;
		itemTable = StaticDataProvider.Get<ItemTable>();
		locTable = LocalizationService.Current;

		FirstRewardID = DataID.Invalid;
		if (Reward.Items != null && Reward.Items.Count > 0)
		{
			FirstRewardID = DataIDService.Current.GetDataIDByID(Reward.Items[0].Def);
		}

		// When both are present, the experience entry's id replaces the item's.
		if(Reward.Experience != null && Reward.Experience.Count > 0)
		{
			FirstRewardID = DataIDService.Current.GetDataIDByID(Reward.Experience[0].Def);
		}
	}

	public void UpdateClaimStatus(int dayCount)
	{
		concurrentDayCount = dayCount;
		RaisePropertyChanged("WasIClaimed");
		RaisePropertyChanged("IsNextReward");
	}
}
