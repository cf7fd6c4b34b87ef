using GameClient;
using GameShared;
using Turbine.Collections;

/// <summary>
/// A model that supports tracking reward changes
/// </summary>
public interface IRewardNotificationModel
{
	/// <summary>
	/// Notifying lists, so observers see each reward change.
	/// </summary>
	NotifyList<RewardCurrency> RewardCurrencies { get; set; }
	NotifyList<RewardItem> RewardItems { get; set; }
	NotifyList<RewardXP> RewardXPs { get; set; }
}
