/*
 * Finishes after the stage's Number of seconds. A coroutine on the shared MonoBehaviourHost waits
 * with scaled time, so a time scale of 0 keeps the stage Running.
 */
using System.Collections;
using Assets.Scripts.Tutorial;
using Turbine.Unity;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Commands
{
	public class TutorialCommandDelay : TutorialCommandBase
	{
		public TutorialCommandDelay()
			: base()
		{
		}

		protected override void OnEnterStage()
		{			
			MonoBehaviourHost.Instance.StartCoroutine(this.Delay());
		}

		private IEnumerator Delay()
		{
			yield return new WaitForSeconds((float)this.stage.Number);

			this.Finish();
		}
	}
}
