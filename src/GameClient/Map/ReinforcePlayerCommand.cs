/*
 * Opens the army builder for a reinforcement march. When the local player already has an active
 * reinforce march to the selected map rectangle, it refuses and raises a notification error
 * instead.
 */
using GameShared;
using GameShared.Error;
using GameShared.Map;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Unity;

namespace GameClient.Map
{
	public class ReinforcePlayerCommand : AttackCommandBase
	{
		public ReinforcePlayerCommand()
		{
			
		}

		protected override string GetMarchType()
		{
			return "reinforce";
		}

		protected override void ShowArmyBuilder()
		{
			if (!CanReinforce())
			{
				var ex = new GameException<ReinforceError>(ReinforceError.TooManyReinforcements, null);
				ex.AsGenericNotificationError().Handle();
				return;
			}

			base.ShowArmyBuilder();

			MapSelectionModel selectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();

			selectionModel.ClearSelection();
		}

		bool CanReinforce()
		{
			// One active reinforce march to the same rectangle blocks another. With no selected
			// rectangle, nothing blocks.
			foreach (MarchResponseObject march in MyMarchesCache.Current.MyActiveMarches)
			{
				if (SelectionData.SelectedMapRect.HasValue)
				{
					if (march.destination == SelectionData.SelectedMapRect.Value &&
						march.marchDef == "reinforce")
					{
						return false;
					}
				}
			}

			return true;
		}

		#region Types

		public enum ReinforceError
		{
			TooManyReinforcements
		}

		#endregion
	}
}
