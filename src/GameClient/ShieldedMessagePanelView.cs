/*
 * Fills a combat message panel for the case where no battle happened because a player was
 * shielded. Refresh sets fixed localized title and result text and a banner for each side from its
 * Allegiance, then hands over to the base combat refresh.
 */
using GameShared;
using Turbine;

namespace GameClient
{
	public class ShieldedMessagePanelView : CombatMessagePanelView
	{
		public string title = string.Empty;
		public string Title 
		{
			get { return this.title; }
			set { SetProperty(ref title, value); }
		}

		private bool isAttacker;
		public bool IsAttacker
		{
			get { return this.isAttacker; }
			set { SetProperty(ref this.isAttacker, value); }
		}

		private BannerDesc defenderBanner;
		public BannerDesc DefenderBanner
		{
			get { return this.defenderBanner; }
			set { SetProperty(ref this.defenderBanner, value); }
		}

		private BannerDesc attackerBanner;
		public BannerDesc AttackerBanner
		{
			get { return this.attackerBanner; }
			set { SetProperty(ref this.attackerBanner, value); }
		}
		
		protected override void Refresh()
		{
			// The direct cast throws for a message of another type; a null message skips both this
			// update and base.Refresh.
			ShieldedMessage message = (ShieldedMessage)Message;
			
			if (message == null)
				return;

			// Player info is set before base.Refresh runs.
			UpdatePlayerInfo(message);
			
			base.Refresh();
		}

		private void UpdatePlayerInfo(ShieldedMessage message)
		{
			Title = LocalizationService.Current.Get ("NO_COMBAT");
			ResultText = LocalizationService.Current.Get ("PLAYER_SHIELDED");
			// A side without player data or an Allegiance gets an empty banner.
			DefenderBanner = (message.Defender != null && message.Defender.Allegiance != null) ? new BannerDesc(message.Defender.Allegiance.Banner) : default(BannerDesc);
			AttackerBanner = (message.Attacker != null && message.Attacker.Allegiance != null) ? new BannerDesc(message.Attacker.Allegiance.Banner) : default(BannerDesc);
		}
	}
}
