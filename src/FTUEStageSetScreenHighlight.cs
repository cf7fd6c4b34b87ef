/*
 * Stage that reads four edges from the stage data and passes them to FTUEScreenHighlight.Current
 * when entered, in left, right, bottom, top order.
 */
using GameClient;
using GameShared;
using Turbine.Unity;

[FTUEStage( FTUEStageType.SetScreenHighlight )]
public class FTUEStageSetScreenHighlight : FTUEStageBase
{
	private float leftEdge, rightEdge, bottomEdge, topEdge;

	public override void Initialize( FTUEStage stage )
	{
		base.Initialize( stage );

		leftEdge = stage.LeftEdge;
		rightEdge = stage.RightEdge;
		bottomEdge = stage.BottomEdge;
		topEdge = stage.TopEdge;
	}

	protected override void OnEnterStage()
	{
		FTUEScreenHighlight.Current.SetHighlight( this.leftEdge, this.rightEdge, this.bottomEdge, this.topEdge );
	}
}
