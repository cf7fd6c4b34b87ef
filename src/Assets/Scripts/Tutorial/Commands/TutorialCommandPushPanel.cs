using Assets.Scripts.Tutorial;
using GameClient;
using Turbine;
using Turbine.Threading.Deferrable;

namespace Assets.Scripts.Tutorial.Commands
{
	public partial class TutorialCommandPushPanel : TutorialCommandBase
	{
		public TutorialCommandPushPanel()
			: base()
		{
		}

		protected override void OnEnterStage()
		{
			// The stage name is the panel type to push on the panel stack.
			PanelOptions options = new PanelOptions();
			options.panelType = (PanelType)System.Enum.Parse(typeof(PanelType), this.stage.Name);
			PanelViewService.Current.PanelViewStack.PushPanelDeferred(options).Then((pv) =>
			{
				this.OnPanelPushed();
			});
		}

		/// <summary>
		/// Finishes once the panel has been pushed.
		/// </summary>
		private void OnPanelPushed()
		{
			this.Finish();
		}
	}
}
