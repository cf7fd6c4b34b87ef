using System;
using GameShared.ClientLogic;

namespace GameClient
{
    /// <summary>
    /// A bridge between the CLE we use for the tutorial script to send
    /// client analytics.
    /// </summary>
    internal class StageSendAnalytics : IClientActionLogic
    {
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            // All parameters are passed through as they are. The step finishes straight away
            // without waiting for the send.
            AnalyticEventUtils.TutorialAnalyticStageV2(parameters);
            finish();
        }

        public void Cleanup(Action finish)
        {
            finish();
        }
    }
}
