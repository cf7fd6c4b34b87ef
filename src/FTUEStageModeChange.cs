using GameClient;
using GameShared;

/// <summary>
/// Switches the tutorial to the mode given in the stage data. A transition plays unless the stage
/// starts from mode 0.
/// </summary>
[FTUEStage( FTUEStageType.ModeChange )]
internal class FTUEStageModeChange : FTUEStageBase
{
	private FTUEMode mode = 0;
	private bool shouldPhoropter = true;

	public override void Initialize( FTUEStage stage )
	{
		base.Initialize( stage );
		this.mode = stage.ModeToTrigger;
		this.autoAdvance = false;
	}

	protected override void OnEnterStage()
	{
		// If we're already in the right mode, complete
		if ( this.mode == FTUEManager.Current.CurrentMode )
		{
			Complete();
		}
		// if we start in FE, no need to play animation
		else if ( FTUEManager.Current.CurrentMode == 0 )
		{
			// This flag is never reset, so a later entry of the same instance also skips the end
			// animation.
			this.shouldPhoropter = false;
			SetMode();
		}
		// Otherwise, do it
		else
		{
			// SetMode runs only after the start delay of the transition has passed.
			FTUEPhoropter.Current.StartAnimation( this.SetMode );
		}
	}

	void SetMode()
	{
		FTUEManager.Current.SetMode( this.mode );

		if ( this.shouldPhoropter )
		{
			FTUEPhoropter.Current.EndAnimation( Complete );
		}
		else
		{
			Complete();
		}
	}

	void Complete()
	{
		FTUEManager.Current.CompleteStage( this.DID );
	}
}
