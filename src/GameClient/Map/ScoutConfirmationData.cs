/*
 * Backs a scout confirmation panel. Initialize takes the target player's metadata, picks a banner,
 * and reads the selected coordinate and march time from the map selection. The confirm command
 * then sends a scout march with no troops to the centre of the selected rectangle and closes the
 * panel.
 */
using GameShared;
using GameShared.Map;
using GameShared.Player;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity;
using Turbine.Logging;
using UnityEngine;

namespace GameClient.Map
{
	public class ScoutConfirmationData : NotificationMonoBehaviour, IInitializable
	{
		const string MarchType = "scout";
		
		MapCoord location;
		PlayerMetadata playerMetadata;
		public BannerDesc bannerDescription;
		string timeToMarch;
		ICommand confirmScoutCommand;

		public ScoutConfirmationData()
		{
			
		}

		public MapCoord Location
		{
			get
			{
				return location;
			}
			set
			{
				this.SetProperty (ref location, value);
			}
		}

		public PlayerMetadata PlayerMetadata
		{
			get
			{
				return playerMetadata;
			}
			set
			{
				this.SetProperty (ref playerMetadata, value);
			}
		}

		public BannerDesc BannerDescription
		{
			get
			{
				return bannerDescription;
			}
			set
			{
				this.SetProperty (ref bannerDescription, value);
			}
		}

		public string TimeToMarch
		{
			get
			{
				return timeToMarch;
			}
			set
			{
				this.SetProperty (ref timeToMarch, value);
			}
		}

		public ICommand ConfirmScoutCommand
		{
			get
			{
				if (null == confirmScoutCommand)
				{
					confirmScoutCommand = new RelayCommand (arg =>
					{
						Scout ();
						ClosePanel ();
					});
				}

				return confirmScoutCommand;
			}
		}

		public void Initialize(object arg, object panelType)
		{
			PlayerMetadata = (PlayerMetadata)arg;
			// Banner priority: the allegiance banner first, then the player's own banner, then the
			// default player banner from static data.
			if (PlayerMetadata.Allegiance != null && !string.IsNullOrEmpty(PlayerMetadata.Allegiance.Banner))
			{
				BannerDescription = new BannerDesc(PlayerMetadata.Allegiance.Banner);
			}
			else if (PlayerMetadata.Player != null && !string.IsNullOrEmpty(PlayerMetadata.Player.banner))
			{
				BannerDescription = new BannerDesc(PlayerMetadata.Player.banner);
			}
			else
			{
				BannerDescription = StaticDataProvider.Get<BannerHouseTable> ().GetDefaultPlayerBanner ();
			}

			var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
			// Assumes a map coordinate is selected when the panel is initialised.
			Location = mapSelectionModel.SelectedMapCoord.Value;
			TimeToMarch = CreateMarchUtils.Instance.GetMarchTime (mapSelectionModel.CurrentSelection, MarchType, 1);
		}

		public void Scout()
		{
			var selectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
			// The current selection is read at send time, so the target is whichever rectangle is
			// selected on confirm, not the coordinate stored by Initialize.
			var marchRequest  = new MarchServiceClient.CreateMarchRequest(MarchType, new System.Collections.Generic.List<MarchServiceClient.MarchingTroopData>(), null, (MapCoord?)selectionModel.CurrentSelection.SelectedMapRect.Value.Center,(long)ReservedDataID.MapMarkerScout);
			CreateMarchUtils.Instance.CreateMarchOrRally(marchRequest, selectionModel.CurrentSelection);
		}

		void ClosePanel()
		{
			var panelViewService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
			panelViewService.PanelViewQueue.ClosePanel();
		}
	}
}
