/*
 * Shows the owner's allegiance banner over a map object. When the map object changes to null, the
 * game object is deactivated. Otherwise a BannerData component is ensured and the owner is looked
 * up in the map metadata cache. Missing metadata deactivates the game object. Found metadata
 * activates it and applies either the allegiance banner or the default player banner.
 */
using UnityEngine;
using GameShared.Player;
using GameShared.Map;
using System;
using Turbine;
using GameShared;

namespace GameClient.Map
{
    public class BannerIndicatorView : IndicatorView<BannerIndicatorAttachmentPoint>
    {
        BannerData bannerInfo;

        public BannerIndicatorView() : base()
        {
        }

        public BannerData BannerInfo 
        { 
            get { return this.bannerInfo; }
            set { SetProperty(ref this.bannerInfo, value); }
        }

        protected override void HandleMapObjectChanged()
        {
            if (this.MapObject == null)
            {
                this.DisableBanner();
                return;
            }

            // GetOrAddComponent reuses a BannerData already on this game object, so repeated
            // changes do not stack components.
            this.BannerInfo = this.gameObject.GetOrAddComponent<BannerData>();
            this.ConfigureBanner();
        }

        protected virtual void ConfigureBanner()
        {
            // The direct cast throws if the map object is not an IOwnedMapNode. Subclasses can
            // override ConfigureBanner to supply the owner another way.
            IOwnedMapNode node = (IOwnedMapNode)this.MapObject;
            GetBannerFromMetadata( node );
        }

        protected void GetBannerFromMetadata(IOwnedMapNode ownedMapNode) 
        {
            GetBannerFromMetadata(ownedMapNode.Owner);
        }

        protected void GetBannerFromMetadata(Guid owner)
        {
            var mapMetadata = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();
            PlayerMetadata metaData;

            if (mapMetadata.TryGetOwnerMetadata(owner, out metaData) == false)
            {
                this.DisableBanner();
                return;
            }

            string bannerString = metaData.Allegiance.Banner;
            // An empty allegiance banner falls back to the default player banner, and the game
            // object is reactivated on this path too.
            if (string.IsNullOrEmpty(bannerString))
            {
                gameObject.SetActive(true);
                this.BannerInfo.SetBannerDataFromDescription( StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner() );
                return;
            }

            gameObject.SetActive(true);
            // The stored banner string is parsed into a BannerDesc before being applied.
            BannerDesc desc = new BannerDesc(bannerString);
            this.BannerInfo.SetBannerDataFromDescription(desc);
        }

        protected void DisableBanner()
        {
            gameObject.SetActive(false);
        }
    }
}
