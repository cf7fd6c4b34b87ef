/*
 * Provides a command that opens the player profile panel. PlayerModel selects the player and
 * returns a promise. The profile panel is then pushed onto the panel view stack together with that
 * promise.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Turbine;
using Turbine.Unity;
using Turbine.ComponentModel;
using Turbine.Unity.Bindings;
using Turbine.Unity.Styling;
using Turbine.Threading.Deferrable;

namespace GameClient
{
	public class ViewPlayerProfile : NotificationMonoBehaviour
	{
		private ICommand viewProfileCommand;
		public ICommand ViewProfileCommand {
			get {
				if( viewProfileCommand == null ) {
					// "as Guid?" gives null for any argument that is not a Guid, and null selects
					// the local player.
					viewProfileCommand = new RelayCommand(
						arg => { ViewProfile(arg as Guid?); }
					);
				}
			
				return viewProfileCommand;
			}
		}

		void ViewProfile( Guid? player )
		{
			PlayerModel model = ServiceProvider.Current.GetService<PlayerModel>();
			// The local player must be known even when another player's GUID is given, because its
			// id is compared below.
			if ((player == null && model == null) || model.MyPlayer == null)
			{
				throw new NullReferenceException("Attempting to view player, but no player GUID can be found.");
			}
			IPromise promise;
			PanelOptions options = new PanelOptions();
			options.panelType = PanelType.PlayerProfile;

			if (player == null || player == model.MyPlayer.PlayerId)
			{
				// Only the local-player case sets a DataContext before the panel opens.
				options.DataContext = model.MyPlayer;
				promise = model.SelectPlayerDeferred(model.MyPlayer.PlayerId);
			}
			else 
			{
				promise = model.SelectPlayerDeferred((Guid)player);
			}

			PanelViewStack stack = ServiceProvider.Current.GetService<PanelViewService>().PanelViewStack;
			stack.PushPanelDeferred(options, promise);
		}
	}
}
