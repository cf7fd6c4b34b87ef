/*
 * Shows the owner name, banner, level and relationship flags for a seat-of-power map node, reusing
 * the base name indicator's bindable properties. When the map object changes,
 * HandleMapObjectChanged looks the node up in MapSearchCache and stores it in SoPNode.
 * ConfigureValues then gets or creates the SeatsOfPowerModel entry for the node's TypeID, marks
 * the seat as watched, queues it for a request and subscribes to the entry's updates. Each update
 * rebinds the owner properties to the entry, and ConfigureLevel falls back to static seat table
 * data when the seat has no owner. Detach unsubscribes and removes the seat from the watch list.
 */
namespace GameClient.Map
{
    using GameClient.Allegiance;
    using GameClient.SeatsOfPower;
	using GameShared;
    using GameShared.Map;
    using GameShared.Player;
    using Turbine;
    using Turbine.Bindings;

    public class NameIndicatorSoPView : NameIndicatorView
    {
		
		/// <summary>
		/// Entry for the current node, set by ConfigureValues; Detach uses it to drop the watch and
		/// the update handler, so it must stay the entry that was subscribed.
		/// </summary>
		GameClient.SeatsOfPower.SeatsOfPowerModelEntry seatEntry;
		public GameClient.SeatsOfPower.SeatsOfPowerModelEntry SeatEntry
		{
			get { return this.seatEntry; }
			set { this.SetProperty(ref this.seatEntry, value); }
		}

		SeatOfPowerNode sopNode;
		public SeatOfPowerNode SoPNode
		{
			get { return this.sopNode; }
			set { this.SetProperty(ref this.sopNode, value); }
		}
		
		bool isControlledByNPC;
		public bool IsControlledByNPC
		{
			get { return this.isControlledByNPC; }
			set { this.SetProperty(ref this.isControlledByNPC, value); }
		}

		/// <summary>
		/// Copied from the entry's static data by ConfigureLevel, and 0 when there is no entry.
		/// </summary>
		float starCountActual;
		public float StarCountActual
		{
			get { return this.starCountActual; }
			set { this.SetProperty(ref this.starCountActual, value); }
		}
		
		/// <summary>
		/// Also clears SoPNode, so SetRelationshipStatus returns early until a seat node has been
		/// found.
		/// </summary>
		protected override void ConfigureDefaultValues()
		{
			base.ConfigureDefaultValues();
			this.SoPNode = null;
		}
		
		/// <summary>
		/// The ownerGuid argument is not read; the entry is keyed by SoPNode.TypeID, so SoPNode
		/// must already be set, as HandleMapObjectChanged does before calling this.
		/// </summary>
		protected override void ConfigureValues(System.Guid ownerGuid)
		{

			var sopModel = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();

			//create a model entry in the SeatsOfPowerModel.
			this.SeatEntry = ( sopModel ).GetOrCreateEntry(this.SoPNode.TypeID);
			// The seat ID recorded here is removed again in Detach.
			SeatsOfPowerModel.Current.seatsWatching.Add (SeatEntry.SeatID);
			sopModel.AddSeatToBackOfRequestList(SeatEntry.SeatID);

			this.SeatEntry.OnUpdated += this.SeatsOfPowerModelEntry_OnUpdated;
			// Running the handler once right away fills the bindings from the entry's current data
			// instead of waiting for its first update.
			this.SeatsOfPowerModelEntry_OnUpdated(this.SeatEntry);


		}

		public override void Attach(IMapObject mapObject, UnityEngine.GameObject visualObject)
		{
			base.Attach(mapObject, visualObject);
		}

		/// <summary>
		/// Unlike the base class, a null map object leaves the current values untouched. When no
		/// seat node is cached for the instance ID, SoPNode is cleared and ConfigureValues is
		/// skipped, so no entry is created or watched.
		/// </summary>
		protected override void HandleMapObjectChanged()
		{
			if (this.MapObject == null)
			{
				return;
			}
			
			var cache = ServiceProvider.Current.GetService<MapSearchCache>();

            SeatOfPowerNode metadata;
            if (!cache.TryGetSeatOfPower(this.MapObject.InstanceID, out metadata))
			{
				IndicatorViewBase.Log.Error("Trying to get a Seat of power but no node is exists for ID: {0}", this.MapObject.InstanceID);
				this.SoPNode = null;
				return;
			}

			this.SoPNode = metadata;
	        	
			this.ConfigureValues(metadata.Owner);

		}

        public override void Detach()
        {
			if (this.SeatEntry != null)
			{
				SeatsOfPowerModel.Current.seatsWatching.Remove(SeatEntry.SeatID);

				this.SeatEntry.OnUpdated -= this.SeatsOfPowerModelEntry_OnUpdated;

			}
            base.Detach();
        }

		/// <summary>
		/// Resets the NPC flag on every update; only SetFallbackName, reached when the entry is
		/// null, sets it back to true.
		/// </summary>
		private void SeatsOfPowerModelEntry_OnUpdated(SeatsOfPowerModelEntry seatEntry)
		{
			this.IsControlledByNPC = false;

			if (seatEntry == null)
			{
				this.SetFallbackName();
				this.SetFallbackBanner();
				this.ConfigureLevel();
				return;
			}

			// These bindings point at the entry itself, so later changes to its owner fields flow
			// to the indicator without another update call.
			Bindings.SetBinding(OwnerNameProperty, Binding.Create(seatEntry, "OwnerName"));
			
			Bindings.SetBinding(PlayerBannerInfoProperty, Binding.Create(seatEntry, "OwnerBanner"));

			Bindings.SetBinding(AllegianceTagProperty, Binding.Create(seatEntry, "OwnerTag"));

			Bindings.SetBinding(AllegianceBannerInfoProperty, Binding.Create(seatEntry, "AllegianceBanner"));

			var mapCache = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();

			PlayerMetadata md;

			// Cached player metadata for the owner takes precedence for the level; otherwise a
			// warning is logged and the entry's own Level is bound.
			if (mapCache.TryGetOwnerMetadata( seatEntry.OwnerIID, out md ))
			{
				Bindings.SetBinding(OwnerLevelProperty, Binding.Create(md,"Home.Level"));
			}
			else
			{
				IndicatorViewBase.Log.Warn("Map cache does not have data for SoP {0} owned by {1}.  Using default ({2}).",
					seatEntry.SeatID, seatEntry.OwnerIID, seatEntry.Level);
				Bindings.SetBinding(OwnerLevelProperty, Binding.Create(seatEntry, "Level"));
			}

			// Runs after the level binding so that, for an unowned seat, ConfigureLevel sets
			// OwnerLevel directly from the seat table.
			this.ConfigureLevel();

		}

		/// <summary>
		/// Uses the owner of SoPNode and ignores mapObj. An empty owner clears both flags. Missing
		/// metadata is looked up in the cache, and if it is still missing the flags are left as
		/// they were.
		/// </summary>
		public override void SetRelationshipStatus( PlayerMetadata md, IMapObject mapObj)
		{
			if( this.SoPNode == null ) { return; }

			if ( this.SoPNode.Owner == System.Guid.Empty )
			{
				this.IsMe = false;
				this.IsAlly = false;
				return;
			}

			if( md == null ) { ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>().TryGetOwnerMetadata( this.SoPNode.Owner, out md ); }
			if( md == null ) { return; }

			this.IsMe = (this.SoPNode.Owner == PlayerModel.Current.MyPlayer.PlayerId);

			this.IsAlly = !this.IsMe && md.Allegiance.LeaderID == AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID;
		}

		/// <summary>
		/// If the seat table has a row for the map object's TypeID, its localized owner name is
		/// shown at level 0 and the seat is marked NPC-controlled; otherwise the generic unknown
		/// name is used. This needs a non-null MapObject.
		/// </summary>
		private void SetFallbackName()
		{
			SeatOfPowerMetadata fallback;
			if( !StaticDataProvider.Get<SeatOfPowerTable>().TryGet( this.MapObject.TypeID, out fallback ) )
			{
				this.SetDefaultName();
				return;
			}

			this.OwnerName = LocalizationService.Current.Get( fallback.OwnerName );
			this.OwnerLevel = 0;
			this.IsControlledByNPC = true;
			this.IsMe = false;
			this.IsAlly = false;
		}

		/// <summary>
		/// The banner comes from BannerHouseTable through the row's Banner key; a missing row or a
		/// null BannerDesc falls back to the default banners.
		/// </summary>
		private void SetFallbackBanner()
		{
			SeatOfPowerMetadata fallback;
			if( !StaticDataProvider.Get<SeatOfPowerTable>().TryGet( this.MapObject.TypeID, out fallback ) )
			{
				this.ConfigureDefaultBanners();
				return;
			}

			var banner = StaticDataProvider.Get<BannerHouseTable>().Get( fallback.Banner ).BannerDesc;
			
			if( banner == null )
			{
				this.ConfigureDefaultBanners();
				return;
			}

			this.PlayerBannerInfo = banner;
		}
        
		/// <summary>
		/// Example: an entry whose OwnerIID is Guid.Empty, with a table DefaultLevel of 3, ends
		/// with OwnerLevel 3; owned entries leave OwnerLevel to the binding.
		/// </summary>
		protected void ConfigureLevel()
		{
			if( this.SeatEntry != null )
				this.StarCountActual = this.SeatEntry.SoPStaticData.StarCountActual;
			else
				this.StarCountActual = 0;
			
			if ( this.SeatEntry == null || this.SeatEntry.OwnerIID == System.Guid.Empty )
			{
				this.SetFallbackLevel();
				return;
			}
		}

		/// <summary>
		/// Level 0 when the seat table has no row for the TypeID.
		/// </summary>
		private void SetFallbackLevel()
		{
			SeatOfPowerMetadata fallback;
			if( !StaticDataProvider.Get<SeatOfPowerTable>().TryGet( this.MapObject.TypeID, out fallback ) )
			{
				this.OwnerLevel = 0;
				return;
			}

			this.OwnerLevel = fallback.DefaultLevel;
		}
    }
}
