/*
 * Queues the do-or-skip panel with this command as the model's init argument. The stage stays
 * Running until DoTutorial or SkipTutorial is called; both end the stage, but only SkipTutorial
 * marks the rest for skipping.
 */
using GameClient;
using GameShared;
using Turbine;

namespace Assets.Scripts.Tutorial.Commands
{
    public class TutorialCommandDoOrSkip : TutorialCommandBase
    {
        /// <summary>
        /// Exposes the stage to the panel's model, since the stage field is protected.
        /// </summary>
        public TutorialStage_V1 Stage { get { return this.stage; } }

        public TutorialCommandDoOrSkip() : base()
        {
        }

        protected override void OnEnterStage()
        {
            var options = new PanelOptions();
            options.panelType = PanelType.DoOrSkipTutorial;
            options.DataContext = new DoOrSkipConfirmationModel();
            // The panel receives this command so its buttons can call DoTutorial or SkipTutorial.
            options.ModelInitArg = this;

            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.EnqueuePanel(options);
        }

        public void DoTutorial()
        {
            this.Finish();
        }

        /// <summary>
        /// The rest of the current tutorial module is skipped: the service stops running its
        /// stages once this one finishes.
        /// </summary>
        public void SkipTutorial()
        {
            ServiceProvider.Current.GetRequiredService<GameClient.Tutorial.TutorialService_V1>().ShouldSkip = true;
            this.Finish();
        }
    }
}
