/*
 * Stage that shows a character text dialog and waits for the player instead of completing itself.
 */
using UnityEngine;

using GameClient;
using GameShared;
using Turbine.Unity;

[FTUEStage( FTUEStageType.CharacterText )]
internal class FTUEStageCharacterText : FTUEStageBase
{
	private CharacterText charText;
	private FTUEStage ftueStage;

	public override void Initialize( FTUEStage stage )
	{
		base.Initialize( stage );
		this.autoAdvance = false;

		// The whole stage is kept because FTUECharacterTextManager reads its EnabledState and DID.
		this.ftueStage = stage;
		this.charText = StaticDataProvider.Get<CharacterTextTable>().Get( stage.CharacterText );
	}

	protected override void OnEnterStage()
	{
		FTUECharacterTextManager.Current.DisplayText( this.charText, this.ftueStage );
	}
}
