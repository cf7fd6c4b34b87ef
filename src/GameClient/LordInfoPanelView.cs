/*
 * Binds the lord info panel to PlayerModel's selected player. On enable it either requests
 * selection of the player passed in the panel options or waits for the next selection, and each
 * SelectedPlayerUpdatedEvent puts the selected player into the Bindings data context.
 */
using UnityEngine;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using Turbine.Unity.Styling;
using GameShared;
using Log = Turbine.Logging.LogManager;

namespace GameClient
{
	public class LordInfoPanelView : PanelViewTabbed
	{
		private Bindings bindings;

		public LordInfoPanelView() : base()
		{
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			PanelViewStack panelStack = PanelViewService.Current.PanelViewStack;
			// Null means no particular player was passed in the panel options.
			PlayerInfo historical = (PlayerInfo)panelStack.CurrentPanelOptions.DataContext;
			if(historical != null)
			{
				LoadHistorical(historical);
			}
			else
			{
				LoadNewSelection();
			}
		}

		private void LoadNewSelection()
		{
			PlayerModel.Current.SelectedPlayerUpdatedEvent += RefreshBindings;
		}

		private void LoadHistorical(PlayerInfo info)
		{
			PlayerModel playerModel = PlayerModel.Current;
			playerModel.SelectedPlayerUpdatedEvent += RefreshBindings;
			// When the passed player is already selected, the subscription stays but no new
			// selection is requested.
			if(info.PlayerId == playerModel.SelectedPlayer.PlayerId)
			{
				return;
			}
			playerModel.SelectPlayerDeferred(info.PlayerId);
		}

		private void RefreshBindings()
		{
			if (bindings == null)
			{
				// Created lazily on the first update and reused afterwards.
				bindings = gameObject.GetOrAddComponent<Bindings>();
			}
			bindings.DataContext = PlayerModel.Current.SelectedPlayer;
		}

		private void OnDisable()
		{
			// Skips unsubscribing when the application is not playing or the model no longer
			// exists.
			if(Application.isPlaying && PlayerModel.Current != null)
			{
				PlayerModel.Current.SelectedPlayerUpdatedEvent -= RefreshBindings;
			}
		}
	}
}
