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


		/// <summary>
		/// Places the pointer over the stage's edges and shows it, or hides it when the stage's
		/// enabled state is off; then the stage finishes.
		/// </summary>
		private void UpdatePointer(PanelView panelView)
		{
			if (this.stage.EnabledState)
			{
				panelView.GetComponent<ScreenPointer>().Initialize(this.stage);
				if (!panelView.IsShowing)
				{
					panelView.Show(true, null);
				}
			}
			else if (panelView.IsShowing)
			{
				panelView.Hide(true, null);
			}
			this.Finish();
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
