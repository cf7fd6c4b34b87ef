/*
 * Stage that writes its stored string into a UI Text when entered.
 */
using UnityEngine.UI;

using GameClient;
using GameShared;
using Turbine.Unity;

[FTUEStage( FTUEStageType.SetText )]
public class FTUEStageSetText : FTUEStageBase
{
    private Text target;
    private string text;

    protected override void OnEnterStage()
    {
        this.target.text = this.text;
    }
}
