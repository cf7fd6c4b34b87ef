/*
 * Turns the filtered raycaster's filtering on or off according to the stage's enabled state, then
 * finishes at once.
 */
using Assets.Scripts.Tutorial;
using Turbine;

namespace Assets.Scripts.Tutorial.Commands
{
	public class TutorialCommandSetFilteredInputState : TutorialCommandBase
	{
		public TutorialCommandSetFilteredInputState()
			: base()
		{
		}


		protected override void OnEnterStage()
		{
			ServiceProvider.Current.GetRequiredService<FilteredGraphicRaycasterService>().SetFilteredState(this.stage.EnabledState);

			this.Finish();
		}
	}
}
