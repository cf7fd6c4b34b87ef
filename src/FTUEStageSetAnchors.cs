/*
 * Stage that sets a RectTransform's anchors when entered: left and bottom form anchorMin, right
 * and top form anchorMax, each a fraction of the parent rect.
 */
using UnityEngine;
using UnityEngine.UI;

using GameClient;
using GameShared;
using Turbine.Unity;

[FTUEStage( FTUEStageType.SetAnchors )]
public class FTUEStageSetAnchors : FTUEStageBase
{
	private float leftEdge, rightEdge, bottomEdge, topEdge;
	private RectTransform target;

	protected override void OnEnterStage()
	{
		this.target.anchorMin = new Vector2( this.leftEdge, this.bottomEdge );
		this.target.anchorMax = new Vector2( this.rightEdge, this.topEdge );
	}
}
