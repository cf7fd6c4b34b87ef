/*
 * Reward requester that, when its base triggers it, changes power by Quantity through the power
 * model over modifyDuration seconds from this object's position. A zero quantity does nothing.
 */
using Turbine;

using UnityEngine;

public class PowerRewardRequester : RewardRequester
{
    public long Quantity { get; set; }

    [SerializeField]
    private float modifyDuration = 1f;

    protected override void RequestReward()
    {
        if (Quantity == 0) { return; }

        var powerModel = ServiceProvider.Current.GetRequiredService<PowerModel>();

        powerModel.ModifyPower(Quantity, modifyDuration, transform.position);
    }
}
