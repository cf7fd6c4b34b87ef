/*
 * Empties the whitelist of the filtered graphic raycaster service, which it takes from the service
 * provider, and finishes in the same call with nothing to wait for.
 */
using Assets.Scripts.Tutorial;
using Turbine;

namespace Assets.Scripts.Tutorial.Commands
{
    public class TutorialCommandClearFilteredInputWhitelist : TutorialCommandBase
    {
        public TutorialCommandClearFilteredInputWhitelist()
            : base()
        {
        }

        protected override void OnEnterStage()
        {
			FilteredGraphicRaycasterService filteredGraphicRaycasterService = ServiceProvider.Current.GetRequiredService<FilteredGraphicRaycasterService>();
            filteredGraphicRaycasterService.ClearWhitelist();
            this.Finish();
        }
    }
}
