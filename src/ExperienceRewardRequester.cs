/*
 * Requests experience gain particles from this object's position for the set quantity.
 */
using UnityEngine;
using GameClient;

public class ExperienceRewardRequester : RewardRequester 
{
	public long Quantity { get; set; }

	protected override void RequestReward()
	{
		ExperiencePool.Current.RequestGainParticles(this.transform.position, this.Quantity);
	}
}
