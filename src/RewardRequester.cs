using System;
using System.Collections;

using UnityEngine;

/// <summary>
/// Requests a reward either when the object is enabled, optionally after a delay, or when it is
/// disabled after having stayed enabled long enough.
/// </summary>
abstract public class RewardRequester : MonoBehaviour
{
    /// <summary>
    /// Amount of delay when `runOnEnable` is false to wait to 
    /// when the object is disabled after being enabled
    /// </summary>
    private const float isActiveDelay = 0.5f;

    [SerializeField]
    private float triggerRequestDelay;

    // The timestamp when the GameObject is enabled for `runOnEnable` false
    private DateTime enableTimestamp;

    [SerializeField]
    private bool runOnEnable = true;

    private void OnEnable()
    {
        if (runOnEnable)
        {
            // The coroutine stops if the object is disabled during the delay, so no reward is
            // requested in that case.
            StartCoroutine(DelayRequestReward());
        }
        else
        {
            enableTimestamp = DateTime.UtcNow;
        }
    }

    private void OnDisable()
    {
        if (!runOnEnable)
        {
            // A brief flash of under half a second counts as not shown, and no reward is
            // requested.
            if ((DateTime.UtcNow - enableTimestamp).TotalSeconds > isActiveDelay)
            {
                RequestReward();
            }
        }
    }

    private IEnumerator DelayRequestReward()
    {
        if(triggerRequestDelay > 0)
        {
            yield return new WaitForSeconds(triggerRequestDelay);
        }

        RequestReward();
    }

    abstract protected void RequestReward();
}
