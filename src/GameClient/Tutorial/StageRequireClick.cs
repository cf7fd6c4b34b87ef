/*
 * Tutorial stage that starts a coroutine on the Unity task scheduler and finishes once the left
 * mouse button is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Turbine;
using Turbine.Threading.Tasks;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Forces the user to click the mouse before returning.
    /// </summary>
    class StageRequireClick : GameShared.ITutorialActionLogic
    {
        public void Run(string[] parameters, System.Action finish)
        {
            IUnityTaskScheduler taskScheduler = Turbine.ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            taskScheduler.StartCoroutine(() => {
                return ListenForClickRoutine(finish);
            });
        }

        private IEnumerator ListenForClickRoutine(Action finish)
        {
            // Polled once per frame. GetMouseButtonUp is true only in the frame where the left
            // button is released.
            while (!Input.GetMouseButtonUp(0))
            {
                yield return null;
            }

            finish();
        }
    }
}
