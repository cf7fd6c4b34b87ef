/*
 * Tutorial stage that writes the first parameter to the debug log, or a placeholder when no
 * parameter is given, and then finishes immediately.
 */
using System;

using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

using Turbine.Logging;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Prints the parameters that are passed in to the log.
    /// </summary>
    class StageDebugLog : GameShared.ITutorialActionLogic
    {
        private ILogger Logger = LogManager.GetLogger<StageDebugLog>();

        public void Run(string[] parameters, Action finish)
        {
            // Only parameters[0] is logged. Any further parameters are ignored.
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
    }
}
