/*
 * Stage that sends an analytics event keyed by the stage's Text when entered, then completes right
 * away because autoAdvance stays on.
 */
using GameClient;
using GameShared;

[FTUEStage( FTUEStageType.Analytics )]
public class FTUEStageAnalytics : FTUEStageBase
{
    private string key;

    public override void Initialize( FTUEStage stage )
    {
        base.Initialize( stage );
        this.key = stage.Text;
    }

    protected override void OnEnterStage()
    {
        AnalyticEventUtils.FTUEAnalyticStage( key );
    }
}
