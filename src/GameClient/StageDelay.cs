using System;
using System.Collections;
using System.Collections.Generic;
using GameShared;
using GameShared.ClientLogic;
using Turbine;
using Turbine.Json;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameClient
{
    /// <summary>
    /// This is a client logic that is used to place a delay in the mult-event
    /// pieces used for the tutorial.  It'll simply make the CLE delay itself
    /// for the designated amount of time, and then continue forward.
    /// </summary>
    internal class StageDelay : IClientActionLogic
    {
        /// <inheritdoc />
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            // parameters[0] is the delay in seconds, parsed with the invariant culture.
            var seconds = float.Parse(parameters[0], System.Globalization.CultureInfo.InvariantCulture);

            // UI input stays blocked for the whole wait. Cleanup unblocks too, so an interrupted
            // delay doesn't leave the UI locked.
            UIEventManager.Block(this);

            ServiceProviderExtensions.GetRequiredService<IUnityTaskScheduler>(
                ServiceProvider.Current).StartCoroutine(() => WaitForDelay(seconds, finish));
        }

        /// <summary>
        /// This is a simple coroutine that will wait a finite amount of time
        /// followed by removing the block on our UIEventManager and returning the
        /// finished action.
        /// </summary>
        private IEnumerator WaitForDelay(float seconds, Action finish)
        {
            // WaitForSeconds uses scaled time, so a time scale of zero stalls this step.
            yield return new WaitForSeconds(seconds);

            UIEventManager.Unblock(this);
            finish();
        }

        /// <inheritdoc />
        public void Cleanup(Action finish)
        {
            UIEventManager.Unblock(this);
            finish();
        }
    }
}
