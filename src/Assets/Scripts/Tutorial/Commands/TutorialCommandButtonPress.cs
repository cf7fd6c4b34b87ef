/*
 * Waits for a click on the Button of the object tagged with the stage name, finishes on that
 * click, and drops its listener during cleanup.
 */
using Assets.Scripts.Tutorial;
using GameClient;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial.Commands
{
	public partial class TutorialCommandButtonPress : TutorialCommandBase
	{
		private Button target;

		public TutorialCommandButtonPress() : base()
		{
		}

		protected override void OnEnterStage()
		{
			// The stage finishes when the button tagged with the stage name is clicked.
			this.target = this.FindGameObjectWithTagMatchingStageName().GetComponent<Button>();
			this.target.onClick.AddListener(this.OnClick);
		}

		private void OnClick()
		{
			this.Finish();
		}

		protected override void OnFinishStage()
		{
			// Removing the listener keeps a later click on the same button from running Finish on
			// this command again.
			if (target != null)
			{
				this.target.onClick.RemoveListener(this.OnClick);
			}
			base.OnFinishStage();
		}
	}
}
