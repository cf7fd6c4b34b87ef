/*
 * Stage action that opens a panel named by its first parameter, choosing between the panel queue
 * and the panel stack by the panel's configured parent. Queued panels finish as soon as they are
 * enqueued. Stacked panels finish once the push completes, whether it succeeds or fails. Cleanup
 * does nothing but finish.
 */
using GameShared;
using GameShared.ClientLogic;
using System;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    internal class StageShowPanel : IClientActionLogic
    {
        private readonly Turbine.Logging.ILogger Logger = LogManager.GetLogger<StageShowPanel>();

        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            string panelTypeString = parameters[0];
            // The name must match a PanelType member exactly; otherwise Enum.Parse throws before
            // finish is ever called.
            PanelType panelType = (PanelType)Enum.Parse(typeof(PanelType), panelTypeString);

            PanelOptions options = new PanelOptions
            {
                panelType = panelType,
                animateShow = true,
                animateHide = true
            };

            if (IsPanelViewQueueType(panelType))
            {
                try
                {
                    PanelViewService.Current.PanelViewQueue.EnqueuePanel(options);
                    finish();
                }
                catch (Exception e)
                {
                    PanelViewQueue_OnException(e, finish);
                }
            }
            else
            {
                PanelViewService.Current.PanelViewStack.PushPanelDeferred(options)
                    .Always((panelView, ex) => PanelViewStack_PanelViewLoaded(panelView, ex, finish));
            }
        }

        private bool IsPanelViewQueueType(PanelType type)
        {
            PanelConfig panelConfig = StaticDataProvider.Get<PanelConfigTable>().GetPanelConfigForPanelType(type.ToString());
            // Only panels whose config parent is exactly "Dialog" use the queue; all others are
            // pushed on the stack.
            return panelConfig.Parent == "Dialog";
        }

        private void PanelViewQueue_OnException(Exception ex, Action finish)
        {
            Logger.Error("Attempting to show panel failed: {0}", ex);
            finish();
        }

        private void PanelViewStack_PanelViewLoaded(PanelView panelView, Exception ex, Action finish)
        {
            // When a push fails, any partly loaded panel is hidden before the error is logged.
            // Finish runs in both cases, so the stage moves on.
            if (ex != null)
            {
                if (panelView != null)
                {
                    panelView.Hide();
                }
                Logger.Error("Attempting to show panel failed: {0}", ex);
            }

            finish();
        }

        public void Cleanup(Action finish)
        {
            finish();
        }
    }
}
