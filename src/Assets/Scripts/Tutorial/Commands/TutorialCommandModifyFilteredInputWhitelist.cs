/*
 * Adds the stage name to the filtered raycaster's whitelist when the stage is enabled, removes it
 * when disabled, and finishes at once.
 */
using Assets.Scripts.Tutorial;
using Turbine;

namespace Assets.Scripts.Tutorial.Commands
{
    public class TutorialCommandModifyFilteredInputWhitelist : TutorialCommandBase
    {
        public TutorialCommandModifyFilteredInputWhitelist()
            : base()
        {
        }

        protected override void OnEnterStage()
        {
			FilteredGraphicRaycasterService filteredGraphicRaycasterService = ServiceProvider.Current.GetRequiredService<FilteredGraphicRaycasterService>();
            if (this.stage.EnabledState)
            {
                // The stage name is the whitelist entry, so the removing stage must use the same
                // name.
                filteredGraphicRaycasterService.AddToWhitelist(this.stage.Name);
            }
            else
            {
                filteredGraphicRaycasterService.RemoveFromWhitelist(this.stage.Name);
            }

            this.Finish();
        }
    }
}
