/*
 * Immutable event payload describing how a device in-app purchase flow ended: the IapService that
 * ran it, whether the purchase succeeded, the Unity Purchasing product involved and, optionally,
 * why it failed. All values are set once in the constructor and exposed through properties with
 * private setters.
 */
using UnityEngine;
using System;


using Turbine;
using Turbine.Logging;
using Turbine.WebUtils;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine.Unity;

using GameShared;
using Newtonsoft.Json;
using Turbine.Threading.Deferrable;
using GameClient.Tutorial;

using UnityEngine.Purchasing;


namespace GameClient
{
#pragma warning disable 0067
public class DeviceIapFlowFinishedEventArgs : EventArgs
{
    /// <summary>
    /// The failure reason defaults to null, which is what a successful purchase passes when it
    /// omits the argument.
    /// </summary>
    public DeviceIapFlowFinishedEventArgs(IapService iapService, bool success, Product product, PurchaseFailureReason? reason = null)
	{
        this.IapService = iapService;
        this.PurchaseSucceeded = success;
        this.ProductBeingPurchased = product;
        this.FailureReason = reason;
	}

    public IapService IapService { get; private set; }

    public PurchaseFailureReason? FailureReason { get; private set; }

    public bool PurchaseSucceeded { get; private set; }

    public Product ProductBeingPurchased { get; private set; }
}
#pragma warning restore 0067
}
