/*
 * Exposes the current daily reward entry and passes each assigned value on as the data context of
 * a serialized bindings object, so the reward's view follows the property.
 */
using GameClient;
using UnityEngine;
using Turbine.Unity.Bindings;

public class TavernPanelView : PanelView
{
	#region Public Properties
	[SerializeField]
	private Bindings currentDailyRewardViewBinding;

	private DailyRewardModelEntry currentDailyReward;

	public DailyRewardModelEntry CurrentDailyReward
	{
		get
		{
			return currentDailyReward;
		}
		set
		{
			SetProperty(ref currentDailyReward, value, "CurrentDailyReward");
			currentDailyRewardViewBinding.DataContext = currentDailyReward;
		}
	}
	#endregion
}
