/*
 * Tutorial stage that parses parameters[0] as a PanelType, pushes that panel with animated show
 * and hide, and finishes right away without waiting for the deferred push.
 */
using System;

using UnityEngine;

using GameShared;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Shows a specified panel type.
    /// </summary>
    class StageShowPanel : ITutorialActionLogic
    {
        public void Run(string[] parameters, Action finish)
        {
            PanelType panelType = (PanelType) Enum.Parse(typeof(PanelType), parameters[0]);

            PanelViewService.Current.PanelViewStack.PushPanelDeferred(new PanelOptions() { panelType = panelType, animateShow=true, animateHide=true});

            finish();
        }
    }
}
