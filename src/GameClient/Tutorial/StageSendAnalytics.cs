using System;

using UnityEngine;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Sends a analytic call to the server
    /// </summary>
    class StageSendAnalytics : GameShared.ITutorialActionLogic
    {
        public void Run(string[] parameters, Action finish)
        {
            // The whole parameter array is passed through unchanged.
            AnalyticEventUtils.TutorialAnalyticStageV2(parameters);

            // finish does not wait for the send to complete.
            finish();
        }
    }
}
