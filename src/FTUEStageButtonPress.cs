/*
 * Stage that completes when its button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

using GameClient;
using GameShared;
using Turbine.Unity;

[FTUEStage( FTUEStageType.ButtonPress )]
public class FTUEStageButtonPress : FTUEStageBase
{
	private Button target;
	private DataID stageDID;

	protected override void OnEnterStage()
	{
		target.onClick.AddListener( OnClick );
	}

	void OnClick()
	{
		FTUEManager.Current.CompleteStage( this.stageDID );
		// The listener removes itself so later clicks do not complete the stage again.
		target.onClick.RemoveListener( OnClick );
	}

}
