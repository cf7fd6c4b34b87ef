/*
 * Runs one tutorial module as an ordered list of stage objects. The constructor builds an instance
 * for each stage DID, using the type FTUEManager maps to that stage's script type. StartModule
 * starts the first stage. Each matching CompleteStage lets the current stage exit, then starts the
 * next one or hands over to FTUEManager.AdvanceModule.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameClient;
using GameShared;
using Turbine.Unity;

public class FTUEModuleBase
{
	public DataID ModuleDID;
	private List<FTUEStageBase> stages = new List<FTUEStageBase>();
	/// <summary>
	/// -1 until StartModule runs.
	/// </summary>
	private int currentStageIndex = -1;

	public FTUEModuleBase( DataID did )
	{
		ModuleDID = did;

		FTUEModule ftueEntry = StaticDataProvider.Get<FTUEModuleTable>().Get( ModuleDID );
		FTUEStageTable ftueStageTable = StaticDataProvider.Get<FTUEStageTable>();

		FTUEStage stage;
		Type moduleType;
		FTUEStageBase moduleBase;
		for ( int i = 0; i < ftueEntry.Stages.Count; ++i )
		{
			stage = ftueStageTable.Get( ftueEntry.Stages[i] );

			// Per-specific-FTUE functionality
			moduleType = FTUEManager.Current.StageMapping[stage.ScriptType];
			// Built with the type's parameterless constructor; Initialize then fills it from the
			// stage data.
			moduleBase = (FTUEStageBase)Activator.CreateInstance( moduleType );
			moduleBase.Initialize( stage );

			Stages.Add( moduleBase );
		}
	}

	public List<FTUEStageBase> Stages
	{
		get { return this.stages; }
		set { this.stages = value; }
	}

	public int CurrentStageIndex
	{
		get { return this.currentStageIndex; }
		// Assigning the index also starts that stage, so both StartModule and the increment in
		// AdvanceStage start a stage.
		private set
		{
			this.currentStageIndex = value;
			// When advancing forward, start the new stage
			this.Stages[this.CurrentStageIndex].StartStage();
		}
	}

	public void StartModule()
	{
		this.CurrentStageIndex = 0;
	}

	public void CompleteStage( DataID did )
	{
		// Completions for any stage other than the current one are ignored, so a late or repeated
		// call does not skip ahead.
		if ( this.Stages[this.CurrentStageIndex].DID != did ) return;

		if ( this.CurrentStageIndex >= 0 )
		{
			// AdvanceStage runs after the stage's exit, either immediately or after the stage's
			// delay.
			this.Stages[this.CurrentStageIndex].Exit( this.AdvanceStage );
		}
	}

	private void AdvanceStage()
	{
		if ( ( this.CurrentStageIndex + 1 ) >= this.Stages.Count )
		{
			FTUEManager.Current.AdvanceModule();
		}
		else
		{
			this.CurrentStageIndex++;
		}
	}
}
