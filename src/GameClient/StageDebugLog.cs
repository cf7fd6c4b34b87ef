using System;
using Turbine.Logging;
using GameShared.ClientLogic;
using Turbine.Logging.NLog;

namespace GameClient
{
    /// <summary>
    /// Allows us to put in-tutorial debug commands for testing.  Forces logs
    /// that go through both UnityEditor.Debug.Log / NLog simultaneously.
    /// </summary>
    internal class StageDebugLog : IClientActionLogic
    {
        private ILogger Logger = LogManager.GetLogger<StageDebugLog>();
    
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            // Logs only parameters[0]. Anything after it is ignored, and an empty list logs a
            // placeholder.
            if (parameters.Length > 0)
            {
                Logger.Debug(parameters[0]);
            }
            else
            {
                Logger.Debug("<EMPTY LOG PROVIDED>");
            }

            finish();
        }

        public void Cleanup(Action finish)
        {
            finish();
        }
    }
}
