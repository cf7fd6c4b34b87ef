/*
 * Sends a currency reward as particles from this object's position, using the prefab and currency
 * ID of the assigned entry.
 */
using UnityEngine;
using Turbine.Unity;
using Turbine.Collections;
using Turbine.ComponentModel;
using GameClient;
using GameShared;
using Turbine.Logging;

public class CurrencyRewardRequester : RewardRequester 
{
	public CurrencyModelEntry ModelEntry { get; set; }
	public long Quantity { get; set; }
	
	protected override void RequestReward()
	{
		// A zero or negative amount is only logged as a warning, and no particles are fired.
		if(Quantity <= 0)
		{
			LogManager.Current.GetLogger<CurrencyRewardRequester>().Warn("Reward quantity is set to {0}, likely unintended!", Quantity);
			return;
		}

		CurrencyParticleSpawner.Instance.FireParticles(this.transform.position, Quantity, ModelEntry.RewardPrefab, ModelEntry.CurrencyDID);
	}
}
