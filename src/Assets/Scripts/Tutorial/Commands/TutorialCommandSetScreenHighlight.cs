/*
 * A tutorial stage that shows a vignette highlight over the stage's edges, or hides it. The screen
 * is blocked while the highlight object is fetched or created, and unblocked whatever the outcome.
 * Any exception raised while updating the highlight is held and thrown again when the stage
 * finishes.
 */
using System;
using GameClient;
using Turbine.Threading.Deferrable;
using UnityEngine;
using Turbine.Unity;
using Turbine.ComponentModel;
using GameShared;
using ServiceClients;
using Turbine.Bindings;
using Turbine.Unity.Styling;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial.Commands
{
    public partial class TutorialCommandSetScreenHighlight : TutorialCommandBase
	{
        private Exception exception;

    	protected override void OnEnterStage()
        {
            // The block is set before the deferred call starts; Always removes it after success
            // and after failure.
            PanelViewService.Current.PanelViewStack.BlockScreen = true;
            ScreenHighlight.GetOrCreateDeferred()
				.Then(screenHighlight =>
				{
					UpdateScreenHighlight(screenHighlight);
				})
				.Always((exception) =>
				{
					PanelViewService.Current.PanelViewStack.BlockScreen = false;
				});
        }

        /// <summary>
        /// Highlights the stage's edges, or hides the highlight when the stage's enabled state is
        /// off. A failure is kept and raised when the stage finishes.
        /// </summary>
        private void UpdateScreenHighlight(ScreenHighlight screenHighlight)
        {
            try
            {
                if (this.stage.EnabledState)
                {
                    screenHighlight.SetHighlightCoords(this.stage.LeftEdge, this.stage.RightEdge, this.stage.BottomEdge, this.stage.TopEdge, ScreenHighlight.HighlightType.Vignette, true);
                }
                else
                {
                    screenHighlight.Hide(true, null);
                }
            }
            catch (Exception e)
            {
                // The exception is stored instead of thrown inside the callback, so Finish below
                // still runs and OnFinishStage can throw it again.
                this.exception = e;
            }
            this.Finish();
        }

        protected override void OnFinishStage()
        {
            if (this.exception != null)
            {
                // Throwing here comes before base.OnFinishStage, so the base finish step does not
                // run for a failed stage.
                throw exception;
            }
            base.OnFinishStage();
        }
    }
}
