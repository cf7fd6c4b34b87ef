/*
 * Displays the owner name, level, allegiance tag and banners of a map object, along with whether
 * the owner is the local player or an ally, and exposes each as a bindable property.
 * HandleMapObjectChanged passes the owner of the IOwnedMapNode to ConfigureValues. ConfigureValues
 * fetches the owner's metadata from MapObjectMetadataCache and binds the properties either to the
 * local player's live models or to that metadata. Subclasses override the virtual configuration
 * and relationship methods. For other owners, a handler on AllegianceModel keeps IsAlly current,
 * and both Detach and OnDestroy remove it.
 */
namespace GameClient.Map
{
	using System;
	using Allegiance;
	using GameShared;
	using GameShared.Map;
	using GameShared.Player;
	using NLog;
	using Turbine;
	using Turbine.Bindings;
	using UnityEngine;

	public class NameIndicatorView : IndicatorView<NameIndicatorAttachmentPoint>
	{
		/// <summary>
		/// Localization key for the name shown when the owner is unknown.
		/// </summary>
		private static string UNKNOWN_KEY = "UNKNOWN_PLAYER_NAME";

		/// <summary>
		/// Each target is registered under a property name of this class, so SetBinding with it
		/// drives the matching property below; PlayerMetadataProperty drives Metadata.
		/// </summary>
		public static readonly IBindingTarget AllegianceBannerInfoProperty = PropertyBindingTarget.Register<NameIndicatorView>
			("AllegianceBannerInfo");
		public static readonly IBindingTarget PlayerBannerInfoProperty  = PropertyBindingTarget.Register<NameIndicatorView>
			("PlayerBannerInfo");
		public static readonly IBindingTarget PlayerMetadataProperty = PropertyBindingTarget.Register<NameIndicatorView>
			("Metadata");
		public static readonly IBindingTarget OwnerNameProperty = PropertyBindingTarget.Register<NameIndicatorView>
			("OwnerName");
		public static readonly IBindingTarget OwnerLevelProperty = PropertyBindingTarget.Register<NameIndicatorView>
			("OwnerLevel");
		public static readonly IBindingTarget AllegianceTagProperty = PropertyBindingTarget.Register<NameIndicatorView>
			("AllegianceTag");

		private BannerDesc allegianceBannerInfo;
		public BannerDesc AllegianceBannerInfo
		{
			get { return this.allegianceBannerInfo; }
			set { this.SetProperty(ref this.allegianceBannerInfo, value); }
		}

		private BannerDesc playerBannerInfo;
		public BannerDesc PlayerBannerInfo
		{
			get { return this.playerBannerInfo; }
			set { this.SetProperty(ref this.playerBannerInfo, value); }
		}

		PlayerMetadata metadata;
		public PlayerMetadata Metadata
		{
			get { return this.metadata; }
			set { this.SetProperty(ref this.metadata, value); }
		}
		
		private string ownerName;
        public string OwnerName
        {
            get { return this.ownerName; }
            set { this.SetProperty( ref this.ownerName, value); }
        }

		private int ownerLevel;
		public int OwnerLevel
		{
			get { return this.ownerLevel; }
			set { SetProperty( ref this.ownerLevel, value); }
		}

		private string allegianceTag;
		public string AllegianceTag
		{
			get { return this.allegianceTag; }
			// Setting the tag first recomputes IsMe and IsAlly from the current Metadata and map
			// object, so every tag update pushed by a binding also refreshes the relationship
			// flags, using an override when a subclass provides one.
			set { 
				this.SetRelationshipStatus(this.Metadata, this.MapObject);
				SetProperty(ref this.allegianceTag, value);
			}
		}

		private bool isMe;
		public bool IsMe
		{
			get { return this.isMe; }
			set { this.SetProperty( ref this.isMe, value); }
		}

		private bool isAlly;
		public bool IsAlly
		{
			get { return this.isAlly; }
			set { this.SetProperty( ref this.isAlly, value); }
		}
				
		/// <summary>
		/// A null map object resets the name and banners. The direct cast requires the object to
		/// implement IOwnedMapNode, otherwise an InvalidCastException is thrown.
		/// </summary>
		protected override void HandleMapObjectChanged()
		{	
			if( this.MapObject == null )
			{
				this.ConfigureDefaultValues();
				return;
			}
			
			var owned = (IOwnedMapNode)this.MapObject;

			this.ConfigureValues(owned.Owner);
		}

		protected virtual void ConfigureDefaultValues()
		{
			this.SetDefaultName();
			this.ConfigureDefaultBanners();
		}

		/// <summary>
		/// Without cached metadata only the default name is applied; the banners and any existing
		/// bindings stay as they were.
		/// </summary>
		protected virtual void ConfigureValues(Guid ownersGuid)
		{

			var mapCache = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();

			PlayerMetadata md;
			if ( !mapCache.TryGetOwnerMetadata (ownersGuid, out md))
			{
				this.SetDefaultName();
				return;
			}

			this.Metadata = md;

			//relative to me
			this.IsMe = (ownersGuid == PlayerModel.Current.MyPlayer.PlayerId);
			// Example: if the local allegiance leader has ID L and the owner's metadata has
			// LeaderID L, IsAlly is true unless the owner is the local player.
			this.IsAlly = !this.IsMe && md.Allegiance.LeaderID == AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID;

			// For the local player the properties bind to live models rather than cached metadata,
			// so the player's own name, banner, castle level and allegiance follow changes; banner
			// strings pass through BannerStringToBannerDesc.
			if( this.IsMe )
			{
				var myPlayer = PlayerModel.Current.MyPlayer;
				Bindings.SetBinding(OwnerNameProperty, Binding.Create(myPlayer, "name"));
				Bindings.SetBinding(PlayerBannerInfoProperty, Binding.Create(myPlayer, "banner", converter: new BannerStringToBannerDesc()));
				Bindings.SetBinding(OwnerLevelProperty, Binding.Create(BuildingModel.Current, "CurrentCastleLevel"));
				Bindings.SetBinding(AllegianceTagProperty, Binding.Create(AllegianceModel.Current, "MyAllegiance.AllegianceLeader.AllegianceTagNoBracket"));
				Bindings.SetBinding(AllegianceBannerInfoProperty, Binding.Create(AllegianceModel.Current, "MyAllegiance.AllegianceLeader.BannerDescription"));
			}
			else
			{	
				Bindings.SetBinding(OwnerNameProperty, Binding.Create(md, "Player.Name"));
				Bindings.SetBinding(PlayerBannerInfoProperty, Binding.Create(md, "Player.banner", converter: new BannerStringToBannerDesc()));
				Bindings.SetBinding(OwnerLevelProperty, Binding.Create(md, "Home.Level"));
				Bindings.SetBinding(AllegianceTagProperty, Binding.Create(md, "Allegiance.Tag"));
				Bindings.SetBinding(AllegianceBannerInfoProperty, Binding.Create(md, "Allegiance.Banner", converter: new BannerStringToBannerDesc()));

				// Subscribed only in this branch; the handler reads Metadata, which has already
				// been set above.
				AllegianceModel.Current.PropertyChanged += AllegianceModel_PropertyChanged;
			}
		}

		/// <summary>
		/// Recomputes IsAlly from the stored Metadata on any AllegianceModel property change.
		/// </summary>
		private void AllegianceModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			this.IsAlly = this.Metadata.Allegiance.LeaderID == AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID;
		}

		/// <summary>
		/// Leaves both flags unchanged when metadata is null or the map object has no owner.
		/// </summary>
		public virtual void SetRelationshipStatus( PlayerMetadata metadata, IMapObject mapObj)
		{
			if( metadata == null )
			{
				return;
			}

			var ownedMapNode = mapObj as IOwnedMapNode;
			if( ownedMapNode == null || ownedMapNode.Owner == System.Guid.Empty )
			{
				return;
			}

			this.IsMe = (ownedMapNode.Owner == PlayerModel.Current.MyPlayer.PlayerId);

			this.IsAlly = !this.IsMe && metadata.Allegiance.LeaderID == AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID;
		}

		/// <summary>
		/// Uses an empty name when no localization service is available.
		/// </summary>
		protected void SetDefaultName()
		{
			this.OwnerName = LocalizationService.Current == null ? string.Empty : LocalizationService.Current.Get(UNKNOWN_KEY);
			this.OwnerLevel = 0;
			this.IsMe = false;
			this.IsAlly = false;
		}

		/// <summary>
		/// Both banners get the default player banner. Any exception from the table is caught and
		/// the banners stay unchanged.
		/// </summary>
		protected void ConfigureDefaultBanners()
		{
			try
			{
				var bannerTable = StaticDataProvider.Get<BannerHouseTable>();
				this.AllegianceBannerInfo = bannerTable.GetDefaultPlayerBanner();
				this.PlayerBannerInfo = bannerTable.GetDefaultPlayerBanner();
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Removing a handler that was never added has no effect, so this runs for every owner; the
		/// catch absorbs any exception raised while reaching AllegianceModel.Current.
		/// </summary>
		public override void Detach()
		{
			base.Detach();
			try
			{
				AllegianceModel.Current.PropertyChanged -= AllegianceModel_PropertyChanged;
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Repeats the removal for objects that are destroyed without being detached.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			try
			{
				AllegianceModel.Current.PropertyChanged -= AllegianceModel_PropertyChanged;
			}
			catch
			{
			}
		}
	}
}
