using GameShared;
using Turbine.Unity;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Commands
{
	public partial class TutorialCommandAnalytics : TutorialCommandBase
	{
		/// <summary>
		/// A tutorial command with no added behaviour here.
		/// </summary>
		public TutorialCommandAnalytics()
			: base()
		{
		}

		protected override void OnEnterStage()
		{
			// The stage name is the tutorial name and the string key the step; the command does
			// not wait for the send.
			AnalyticEventUtils.TutorialAnalyticStageV2(new string[] { this.stage.Name, this.stage.StringKey ?? string.Empty });
			this.Finish();
		}
	}
}
