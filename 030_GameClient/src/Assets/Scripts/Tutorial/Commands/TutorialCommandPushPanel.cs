using Assets.Scripts.Tutorial;
using GameClient;
using Turbine;

namespace Assets.Scripts.Tutorial.Commands
{
	public partial class TutorialCommandPushPanel : TutorialCommandBase
	{
		public TutorialCommandPushPanel()
			: base()
		{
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
