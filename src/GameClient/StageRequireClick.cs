using System;
using System.Collections;
using GameShared.ClientLogic;
using Turbine;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// This is a client logic that will hault any further execution until
    /// it detects a mouse click from the user.
    /// </summary>
    internal class StageRequireClick : IClientActionLogic
    {

        /// <inheritdoc />
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            // Any left mouse release ends this step, no matter where the click lands.
            ServiceProviderExtensions.GetRequiredService<IUnityTaskScheduler>(
                ServiceProvider.Current).StartCoroutine(
                () => ListenForClickRoutine(finish));
        }

        /// <summary>
        /// This is a coroutine that waits for a mouse up event.  While it contains
        /// a yield within the while loop, nothing will be processed until we detect
        /// the click action.
        /// </summary>
        private IEnumerator ListenForClickRoutine(Action finish)
        {
            // The loop checks once per frame by yielding null. Cleanup does not stop the
            // coroutine, so a later click can still call finish.
            while (!Input.GetMouseButtonUp(0))
            {
                yield return null;
            }

            finish();
        }

        /// <inheritdoc />
        public void Cleanup(Action finish)
        {
            finish();
        }
    }
}
