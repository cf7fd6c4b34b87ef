using UnityEngine;
using Turbine.Unity;
using GameClient;
using GameShared;

public class ItemRewardRequester : RewardRequester 
{
	/// <summary>
	/// The Item Data to be granted as a reward.
	/// </summary>
	private Item itemData;
	
	/// <summary>
	/// Gets or sets the item data.
	/// </summary>
	/// <value>The item data.</value>
	public Item ItemData 
	{ 
		get { return itemData; }
		set { itemData = value; }
	}
	
	protected override void RequestReward()
	{
		// ItemData is passed as it is, with no null check, so it should be set before the reward
		// fires.
		ItemGainBoxPool.Current.TriggerItemGain(this.transform.position, ItemData);
	}
}
