/*
 * Stage that shows or hides a registered object's child through FTUERegisteredGO, which also stops
 * that object's Start from hiding the child again.
 */
using UnityEngine;

using GameClient;
using GameShared;
using Turbine.Unity;

[FTUEStage( FTUEStageType.SetEnabledState )]
public class FTUEStageSetEnabledState : FTUEStageBase
{
	private GameObject target;
	private bool state;

	protected override void OnEnterStage()
	{
		target.GetComponent<FTUERegisteredGO>().SetActive( this.state );
	}
}
