/*
 * Shows the player who scouted this player. Refresh looks up the scouter in the event's metadata
 * owners, publishes that player and id, and picks a banner in a fixed order: the allegiance
 * banner, then the player's own banner, then the default player banner.
 */
using Turbine;
using Turbine.Bindings;
using Turbine.Threading.Deferrable;
using GameShared;
using GameShared.Player;
using System;

namespace GameClient
{
	/// <summary>
	/// Tells the player they were scouted, and shows who scouted them and that player's banner.
	/// </summary>
	public class ScoutedMessagePanelView : GenericMessagePanelView
	{
		private Guid scoutingPlayerId;

		protected PlayerMetadata scoutingPlayer = new PlayerMetadata();
		public PlayerMetadata ScoutingPlayer
		{
			get { return this.scoutingPlayer; }
			set { SetProperty(ref this.scoutingPlayer, value); }
		}

		public ScoutedMessagePanelView()
		{
		}

		public ScoutingTargetEvent EventData
		{
			// The message is cast again on each read, so EventData always follows the current
			// Message.
			get { return (this.Message as ScoutedMessage).EventData; }
		}

		public Guid ScoutingPlayerId
		{
			get { return this.scoutingPlayerId; }
			set { SetProperty(ref this.scoutingPlayerId, value); }
		}

		public BannerDesc bannerDescription;
		public BannerDesc BannerDescription
		{
			get { return this.bannerDescription; }
			set { SetProperty(ref this.bannerDescription, value); }
		}

		protected override void Refresh()
		{
			// The base refresh runs before any scouter property here is set.
			base.Refresh ();

			// The indexer throws KeyNotFoundException when the scouter is missing from the
			// metadata owners.
			PlayerMetadata playerMetadata = EventData.Metadata.Owners[EventData.Scouter];

			ScoutingPlayer = playerMetadata;
			ScoutingPlayerId = EventData.Scouter;

			//Banner Texture
			if ((playerMetadata.Allegiance != null) && !string.IsNullOrEmpty(playerMetadata.Allegiance.Banner))
			{
				// An allegiance banner wins over the player's own banner when both are present.
				BannerDescription = new BannerDesc(playerMetadata.Allegiance.Banner);
			}
			else if ((playerMetadata.Player != null) && !string.IsNullOrEmpty(playerMetadata.Player.banner))
			{
				BannerDescription = new BannerDesc(playerMetadata.Player.banner);
			}
			else {
				// With no banner string, this sets the default so the banner from an earlier
				// message is not kept.
				BannerDescription = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner();
			}
		}
	}
}
