/*
 * Switches the tutorial lock on combat-map selection: an enabled stage adds the lock and a
 * disabled stage removes it. The command then finishes at once, so a pair of stages can lock and
 * later unlock selection.
 */
using Assets.Scripts.Tutorial;
using GameClient.Map;
using Turbine;

namespace Assets.Scripts.Tutorial.Commands
{
	public class TutorialCommandCombatMapIgnoreSelection : TutorialCommandBase
	{
		public TutorialCommandCombatMapIgnoreSelection()
			: base()
		{
		}

		protected override void OnEnterStage()
		{
			if (this.stage.EnabledState)
			{
				ServiceProvider.Current.GetRequiredService<GameClient.Map.MapSelectionModel>().AddMapSelectionLock(MapSelectionModel.InputLockReason.tutorial);
			}
			else
			{
				ServiceProvider.Current.GetRequiredService<GameClient.Map.MapSelectionModel>().RemoveMapSelectionLock(MapSelectionModel.InputLockReason.tutorial);
			}

			this.Finish();
		}
	}
}
