using System;
using GameShared;
using GameShared.ClientLogic;
using Turbine.Json;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.Events;
using UnityEngine.UI;
using Turbine.Logging;

namespace GameClient
{
    /// <summary>
    /// This is a client logic that is used to hide the character text
    /// dialog that is shown during the tutorial.
    /// </summary>
    public class StageHideDialog : IClientActionLogic
    {
        private ILogger Logger = LogManager.GetLogger<StageHideDialog>();

        /// <inheritdoc />
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            // Whether the dialog is found or the lookup fails, finish is called exactly once, so
            // the tutorial never stalls on this step.
            PanelViewService.Current.GetAnyOrCreatePanelViewDeferred(PanelType.CharacterTextDialog).Then((panelView) =>
            {
                // Hide receives finish as its callback, so the step ends only after the hide
                // completes.
                panelView.Hide(true, finish);
            }).Catch((ex) =>
            {
                // A failure is only logged, and the step still finishes.
                Logger.Error("Attempting to hide dialog in tutorial, failed.");
                finish();
            });
        }

        /// <inheritdoc />
        public void Cleanup(Action finish)
        {
            finish();
        }
    }
}
