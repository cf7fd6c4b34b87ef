/*
 * Represents one row of a liege search result: the candidate liege's ID, search data, metadata and
 * optional title, a banner and avatar for display, and a command that sends that liege an invite.
 * The constructor reads everything from a metadata set keyed by owner ID. The invite closes the
 * current panel once the player has an allegiance leader.
 */
using GameClient;
using System;
using AllegianceServiceClient;
using GameClient.Allegiance;
using GameShared;
using GameShared.Player;
using GameShared.Player;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

public class LiegeFinderEntry : NotificationObject
{
    Guid liegeGuid;
    BannerDesc banner;
    LiegeSearchResponse liegeSearchData;
    PlayerMetadata liegeMetadata;
    TitleMetadata titleData;
    Avatar avatarDescription;

    /// <summary>
    /// Both guid and the search result's TopLiege must be keys in metadata.Owners. The banner and
    /// avatar shown come from the top liege's record, not from the searched liege's.
    /// </summary>
    public LiegeFinderEntry(Guid guid, LiegeSearchResponse lsr, GameShared.Map.MetadataSet metadata)
    {
        this.liegeGuid = guid;
        this.LiegeSearchData = lsr;
        this.LiegeMetadata = metadata.Owners[guid];
        // Without a seat, TitleData stays null.
        if (this.LiegeMetadata.Seat != null)
        {
            var table = StaticDataProvider.Get<GameShared.TitleMetadataTable>();
            this.TitleData = table.Get((long)this.LiegeMetadata.Seat.TitleDID);
        }

        var GUID = new Guid(lsr.TopLiege);
        var ownerMetadata = metadata.Owners[GUID];
        this.UpdateBanner(ownerMetadata.Player.banner);
        this.UpdateAvatar(ownerMetadata.Player.AvatarDescription);
    }

    public Guid LiegeGuid
    {
        get { return this.liegeGuid; }
        set
        {
            SetProperty<Guid>(ref this.liegeGuid, value, "LiegeGuid");
        }
    }

    public BannerDesc Banner
    {
        get { return this.banner; }
        set
        {
            SetProperty<BannerDesc>(ref this.banner, value, "Banner");
        }
    }

    public LiegeSearchResponse LiegeSearchData
    {
        get { return this.liegeSearchData; }
        set
        {
            SetProperty<LiegeSearchResponse>(ref this.liegeSearchData, value, "LiegeSearchData");
        }
    }

    public PlayerMetadata LiegeMetadata
    {
        get { return this.liegeMetadata; }
        set
        {
            SetProperty<PlayerMetadata>(ref this.liegeMetadata, value, "LiegeMetadata");
        }
    }

    public TitleMetadata TitleData
    {
        get { return this.titleData; }
        set
        {
            SetProperty<TitleMetadata>(ref this.titleData, value, "TitleData");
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

    ICommand inviteLiegeCommand;
    /// <summary>
    /// The command is built on first read and then reused, so every binding shares one command; its
    /// argument is ignored.
    /// </summary>
    public ICommand InviteLiegeCommand
    {
        get
        {
            if (this.inviteLiegeCommand == null)
            {
                this.inviteLiegeCommand = new RelayCommand((arg) => this.InviteLiege());
            }

            return this.inviteLiegeCommand;
        }
    }

    private void UpdateBanner(string banner)
    {
        // A null or empty banner string falls back to the default player banner from the static
        // banner table.
        if (string.IsNullOrEmpty(banner))
        {
            this.Banner = StaticDataProvider.Get<GameShared.BannerHouseTable>().GetDefaultPlayerBanner();
        }
        else
        {
            this.Banner = new BannerDesc(banner);
        }
    }

    private void UpdateAvatar(Avatar avatarDescription)
    {
        this.AvatarDescription = avatarDescription;
    }

    private void InviteLiege()
    {
        OfferModel.Current.InviteLiege(this.LiegeGuid).Then(() =>
        {
            // The panel is popped only if MyAllegiance reports a leader once the invite promise
            // resolves; otherwise the finder stays open.
            if (AllegianceModel.Current.MyAllegiance.AllegianceLeader != null)
            {
                GameClient.PanelViewService.Current.PanelViewStack.PopPanel();
            }
        });
    }
}
