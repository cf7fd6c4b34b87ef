/*
 * Represents one player in the allegiance hierarchy as a bindable object. Identity and display
 * data come from PlayerMetadata, and hierarchy counts come from an AllegiancePlayerInfo. The liege
 * chain (Bannermen) and seats of power are attached later and may stay null until loaded. Setters
 * raise notifications for their own property and for every computed property that reads it, so
 * bound views refresh values such as Followers or HasLiege. GetBannermenDeferred and
 * GetSeatsDeferred return the cached object when present and otherwise ask AllegianceModel for it.
 * Assigning Seats also derives PlayerTitle through the title table and localization.
 */
using System;

using AllegianceServiceClient;
using GameClient.Error;
using SeatOfPowerServiceClient;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared;
using GameShared.Player;
using JetBrains.Annotations;
using GameShared.Error;
using Turbine.Unity.Bindings;
using NLog;

namespace GameClient.Allegiance
{
	public class AllegiancePlayer : NotificationObject
	{
		private Guid playerID;
		private string playerName;
		private int level;
		private int tier;
		private BannerDesc bannerDescription;
		private BannerDesc playerBannerDescription;
		private Avatar playerAvatar;
		private string playerTitle;
		private AllegiancePlayerInfo playerInfo;
		private AllegiancePlayerBannermen bannermen;
		private AllegianceSeats seats;


		/// <summary>
		/// Shared placeholder built with the parameterless constructor, so PlayerInfo, Bannermen
		/// and Seats are null and the guarded counts read as zero.
		/// </summary>
		public static AllegiancePlayer		Empty =  new AllegiancePlayer();
		
		public AllegiancePlayer()
		{
		}	
		
		/// <summary>
		/// Without metadata the name falls back to the Guid's string form; with metadata, name,
		/// level, avatar and both banners are filled in before the id and info are assigned.
		/// </summary>
		public AllegiancePlayer(Guid id, AllegiancePlayerInfo info, PlayerMetadata metadata = null)
		{
			if (metadata == null)
			{
				PlayerName = id.ToString();
			}
			else
			{
				UpdateWithMetadata(metadata);
			}
			PlayerID = id;
			PlayerInfo = info;
		}

		public Guid PlayerID
		{
			get { return playerID; }
			// PlayerIsMe and PlayerIsLiege compare against this id, so both are re-announced
			// whenever it changes.
			set
			{
				SetProperty(ref playerID, value, "PlayerID");
				RaisePropertyChanged("PlayerIsMe");
				RaisePropertyChanged("PlayerIsLiege");
			}
		}

		public string PlayerName
		{
			get { return playerName; }
			set { SetProperty(ref playerName, value, "PlayerName"); }
		}

		public string AllegianceTag
		{
			// Wraps the tag in brackets, e.g. tag "ABC" becomes "[ABC]".
			get { return $"[{PlayerInfo.Tag}]"; }
		}

		public string AllegianceTagNoBracket
		{
			get { return PlayerInfo.Tag; }
		}

		public int Level
		{
			get { return level; }
			set { SetProperty(ref level, value, "Level"); }
		}
		
		public int Tier
		{
			get { return tier; }
			set { SetProperty(ref tier, value, "Tier"); }
		}

		public BannerDesc BannerDescription
		{
			get { return bannerDescription; }
			set { SetProperty(ref bannerDescription, value, "BannerDescription"); }
		}

		public BannerDesc PlayerBannerDescription
		{
			get { return playerBannerDescription; }
			set { SetProperty(ref playerBannerDescription, value, "PlayerBannerDescription"); }
		}

		public Avatar PlayerAvatar
		{
			get { return playerAvatar; }
			set { SetProperty(ref playerAvatar, value, "PlayerAvatar"); }
		}
		
		public bool AllegianceEmpty
		{
			// With a null PlayerInfo, LiegeID is Guid.Empty and Followers is 0, so a player whose
			// info isn't loaded counts as having an empty allegiance.
			get { return LiegeID == Guid.Empty && Followers <= 0; }
		}
		
		public String		PlayerTitle
		{
			get { return playerTitle; }
			set
			{
				SetProperty(ref playerTitle, value, "PlayerTitle");
				RaisePropertyChanged("ShowPlayerTitle");
			}
		}

		public bool			ShowPlayerTitle
		{
			// Only null or "" hide the title; a whitespace-only title still shows.
			get { return PlayerTitle != null && PlayerTitle != string.Empty; }
		}

		public bool PlayerIsMe
		{
			get { return PlayerModel.Current.MyPlayer.PlayerId == PlayerID; }
		}

		public bool PlayerIsLiege
		{
			get { return AllegianceModel.Current.MyAllegiance.LiegeID == PlayerID; }
		}

		public AllegiancePlayerInfo PlayerInfo
		{
			get { return playerInfo; }
			// The Changing/Changed pairs wrap SetProperty so listeners of the derived properties
			// see old values before the swap and new ones after; nothing is raised when the same
			// instance is assigned again.
			set
			{
				if (playerInfo != value)
				{
					RaisePropertyChanging("Followers");
					RaisePropertyChanging("Height");
					RaisePropertyChanging("LiegeID");
					RaisePropertyChanging("PublicSlots");
					RaisePropertyChanging("PrivateSlots");
					RaisePropertyChanging("Slots");
					
					SetProperty(ref playerInfo, value, "PlayerInfo");
					RaisePropertyChanged("Followers");
					RaisePropertyChanged("Height");
					RaisePropertyChanged("LiegeID");
					RaisePropertyChanged("PublicSlots");
					RaisePropertyChanged("PrivateSlots");
					RaisePropertyChanged("Slots");
					RaisePropertyChanged("AllegianceTag");
					RaisePropertyChanged("AllegianceTagNoBracket");
					RaisePropertyChanged("HasLiege");
				}
			}
		}

		public int Followers
		{
			// These derived values fall back to 0 (or Guid.Empty) while PlayerInfo is null.
			get { return PlayerInfo != null ? PlayerInfo.Followers : 0; }
		}

		public int Height
		{
			get { return PlayerInfo != null ? PlayerInfo.Height : 0; }
		}

		public Guid LiegeID
		{
			get { return PlayerInfo != null ? PlayerInfo.LiegeID : Guid.Empty; }
		}

		public bool HasLiege
		{
			get { return PlayerInfo != null && PlayerInfo.LiegeID != Guid.Empty; }
		}

		public int PrivateSlots
		{
			get { return PlayerInfo != null ? PlayerInfo.PrivateSlots : 0; }
		}

		public int PublicSlots
		{
			get { return PlayerInfo != null ? PlayerInfo.PublicSlots : 0; }
		}

		public int Slots
		{
			get { return PlayerInfo != null ? PlayerInfo.Slots : 0; }
		}

		public bool CanHaveLiege
		{
			// E.g. with a maximum height of 3, height 2 may still take a liege and height 3 may
			// not.
			get { return Height < AllegianceModel.Current.MaxHierarchyHeight.Value; }
		}

		public AllegiancePlayerBannermen Bannermen
		{
			get { return bannermen; }
			set
			{
				// AllegianceLeader is read from Bannermen, so its notifications bracket the
				// assignment.
				if (bannermen != value)
				{
					RaisePropertyChanging("AllegianceLeader");
					SetProperty(ref bannermen, value, "Bannermen");
					RaisePropertyChanged("AllegianceLeader");
				}
			}
		}

		public AllegiancePlayer AllegianceLeader
		{
			// Starts from this player and only moves to the top of the bannermen's liege chain
			// when a liege id exists and bannermen are loaded. If those bannermen report no
			// leader, the thrown error is logged and this player is returned, so a player with no
			// liege or unloaded bannermen is its own leader.
			get
			{
				AllegiancePlayer allegLeader = this;
				try
				{
					if (!LiegeID.Equals(Guid.Empty) && bannermen != null)
					{
						allegLeader = Bannermen.AllegianceLeader;
						if (allegLeader == null)
						{
							throw new Exception(
								"LiegeID was not Empty but Bannermen had no leader data! Inconsistent state.");
						}
					}
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError("Failed to get bannermen");
					UnityEngine.Debug.LogException(e);
				}
				return allegLeader;
			}
		}

		public IPromise<AllegiancePlayerBannermen> GetBannermenDeferred()
		{
			// When bannermen aren't loaded, asks AllegianceModel to update this player (second
			// argument true) and resolves with the Bannermen of the player it returns; otherwise
			// resolves at once with the cached object.
			return bannermen == null
				? AllegianceModel.Current.UpdateAllegianceDeferred(this, true).Then(player => player.Bannermen)
				: Promise<AllegiancePlayerBannermen>.FromValue(bannermen);
		}

		public AllegianceSeats Seats
		{
			get { return seats; }
			set
			{
				SetProperty(ref seats, value, "Seats");

				// A title is derived only when there is at least one seat, the player owns a valid
				// title id, and the table has an entry for it; otherwise PlayerTitle keeps its
				// previous value.
				if (Seats != null && Seats.SeatList.Count > 0)
				{
					if (Seats.GetTitleOwnedByPlayer(PlayerID) != DataID.Invalid)
					{
						if (StaticDataProvider.Get<TitleMetadataTable>().Get((long) Seats.GetTitleOwnedByPlayer(PlayerID)) !=
						    null)
						{
							var titleAsset =
								StaticDataProvider.Get<TitleMetadataTable>()
									.Get((long) Seats.GetTitleOwnedByPlayer(PlayerID));

							if (PlayerAvatar != null)
							{
								// Female title names are used only when an avatar exists and asks
								// for them; with no avatar the male name is used.
								PlayerTitle = PlayerAvatar.UsesFemaleTitles
									? LocalizationService.Current.Get(titleAsset.FriendlyFemaleName)
									: LocalizationService.Current.Get(titleAsset.FriendlyMaleName);
							}
							else
							{
								PlayerTitle = LocalizationService.Current.Get(titleAsset.FriendlyMaleName);
							}
						}
					}
				}
				// Raised on every assignment, including null, since HasSeatsOfPower reads Seats.
				RaisePropertyChanged("HasSeatsOfPower");
			}
		}

		public bool HasSeatsOfPower
		{
			get
			{
				// Checks SeatModelList, whereas the Seats setter and GetPlayerOwnedSeatOfPower
				// read SeatList.
				if (Seats == null || Seats.SeatModelList == null)
				{
					return false;
				}
				else
				{
					return Seats.SeatModelList.Count > 0;
				}
			}
		}

		public SeatOfPowerObject GetPlayerOwnedSeatOfPower(Guid playerId)
		{
			if (Seats == null || Seats.SeatList == null)
			{
				return null;
			}
			// Linear scan that returns the first seat whose owner has this id, skipping ownerless
			// seats; null when nothing matches.
			for (var i = 0; i < Seats.SeatList.Count; i++)
			{
				if (Seats.SeatList[i].Owner == null)
				{
					continue;
				}
				if (Seats.SeatList[i].Owner.PlayerID.Equals(playerId))
				{
					return Seats.SeatList[i];
				}
			}
			return null;
		}

		public IPromise<AllegianceSeats> GetSeatsDeferred()
		{
			// Same caching pattern as GetBannermenDeferred; this method does not itself assign the
			// fetched seats.
			return seats == null
				? AllegianceModel.Current.GetAllegianceSeatsOfPowerDeferred(this)
				: Promise<AllegianceSeats>.FromValue(seats);
		}

		public void UpdateWithMetadata(PlayerMetadata metadata)
		{
			// Expects metadata.Player to be non-null; metadata.Allegiance may be null.
			PlayerName = metadata.Player.Name;
			Level = metadata.Player.level;
			if (!String.IsNullOrEmpty(metadata.Player.banner))
			{
				PlayerBannerDescription = new BannerDesc(metadata.Player.banner);
			}
			else
			{
				// A missing player banner falls back to the table's default player banner.
				PlayerBannerDescription =  StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner();
			}

			PlayerAvatar = metadata.Player.AvatarDescription;
			if (metadata.Allegiance != null && !String.IsNullOrEmpty(metadata.Allegiance.Banner))
			{
				BannerDescription = new BannerDesc(metadata.Allegiance.Banner);
			}
			else
			{
				// With no allegiance banner, the allegiance banner mirrors the player banner,
				// which is why PlayerBannerDescription is set first.
				BannerDescription = PlayerBannerDescription; 
			}
		}
	}
}
