/*
 * Wraps an allegiance offer response for UI binding, adding the other player's banner and avatar
 * and the direction of the offer. Assigning Metadata fills BannerInfo and AvatarDescription from
 * the player record. OfferKind drives the two TypeIs flags. GoToPlayerID compares the wrapped
 * response with the currently selected player to pick the other party.
 */
using System;
using AllegianceServiceClient;
using GameShared;
using GameShared.Player;
using Turbine.ComponentModel;

namespace GameClient.Allegiance
{
    public class Offer : NotificationObject
    {
        PlayerMetadata metadata;
        BannerDesc bannerInfo;
        Avatar avatarDescription;
        OfferType offerKind;

        /// <summary>
        /// Starts with an empty response, empty metadata and an Unknown kind, so offer is not null
        /// until a caller replaces it; BannerInfo and AvatarDescription stay null until Metadata is
        /// set with a player.
        /// </summary>
        public Offer()
            : base()
        {
            this.offer = new OfferResponseObject();
            this.metadata = new PlayerMetadata();
            this.offerKind = OfferType.Unknown;
        }

        public OfferResponseObject offer { get; set; }

        public PlayerMetadata Metadata
        {
            get
            {
                return this.metadata;
            }
            set
            {
                this.metadata = value;

                // When the metadata or its Player is null, the banner and avatar keep their
                // earlier values.
                if (this.metadata != null && this.metadata.Player != null)
                {
                    this.BannerInfo = new BannerDesc(metadata.Player.banner);
                    this.AvatarDescription = (metadata.Player.AvatarDescription);
                }
            }
        }

        public BannerDesc BannerInfo
        {
            get { return this.bannerInfo; }
            set
            {
                SetProperty<BannerDesc>(ref this.bannerInfo, value, "BannerInfo");
            }
        }

        public Avatar AvatarDescription
        {
            get { return this.avatarDescription; }
            set
            {
                SetProperty<Avatar>(ref this.avatarDescription, value, "AvatarDescription");
            }
        }

        public OfferType OfferKind
        {
            get
            {
                return this.offerKind;
            }
            set
            {
                SetProperty<OfferType>(ref this.offerKind, value, "OfferKind");
                // TypeIsVassal and TypeIsLiege are computed from OfferKind and have no setters, so
                // their change notices are raised here for bindings to re-read them.
                this.RaisePropertyChanged("TypeIsVassal");
                this.RaisePropertyChanged("TypeIsLiege");
            }
        }

        public bool TypeIsVassal { get { return this.OfferKind == OfferType.Vassal; } }

        public bool TypeIsLiege { get { return this.OfferKind == OfferType.Liege; } }


        public Guid GoToPlayerID
        {
            get
            {
                // If the selected player is the vassal, the liege is the one to go to; otherwise
                // VassalId is returned, even when the selected player matches neither ID.
                if (this.offer.VassalId == PlayerModel.Current.SelectedPlayer.PlayerId)
                {
                    return this.offer.LiegeId;
                }
                else
                {
                    return this.offer.VassalId;
                }
            }
        }
    }
}
