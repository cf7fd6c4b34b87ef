using Assets.Scripts.Tutorial;
using GameClient;
using Turbine.Threading.Deferrable;

namespace Assets.Scripts.Tutorial.Commands
{
	public partial class TutorialCommandSetPointer : TutorialCommandBase
	{
		public TutorialCommandSetPointer()
			: base()
		{
		}


		protected override void OnEnterStage()
		{
			// Reuses any existing screen-pointer panel or creates one, then updates the pointer
			// once the panel is ready.
			PanelViewService.Current.GetAnyOrCreatePanelViewDeferred(PanelType.ScreenPointer, null).Then((panelView) =>
			{
				this.UpdatePointer(panelView);
			});
		}
	}
}
