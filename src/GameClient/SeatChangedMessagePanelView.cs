/*
 * Fills the detail panel for a seat-of-power owner change. Refresh reads the seat metadata and
 * looks up the new and previous owners in the message's owner map. It builds the localized seat
 * title, choosing the female or male title by the new owner's avatar, and centers Location on the
 * seat's rectangle when one is known. It then starts an asynchronous texture load and sets the
 * owner names and has-owner flags before calling base.Refresh last.
 */
using GameShared;
using Turbine;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine.Bindings;
using System;
using Turbine.Unity.Styling;
using Turbine.Collections;
using Turbine.Net;
using Turbine.Json;
using Turbine.Threading.Deferrable;
using Turbine.Logging;
using GameShared.Player;

namespace GameClient
{
    public class SeatChangedMessagePanelView : GenericMessagePanelView
    {
        private ILogger logger;

        string newOnwerName = string.Empty;
        string prevOwnerName = string.Empty;
        /// <summary>
        /// Both flags start true and are set on each refresh from whether the owner guids are
        /// empty.
        /// </summary>
        bool hasNewOwner = true;
        bool hasPrevOwner = true;

        GameShared.Map.MapRect rect;
        string titleText;
        BannerDesc newOwnerBanner;
        BannerDesc prevOwnerBanner;
        SeatOfPowerMetadata metadata;
        Texture2D focusTexture;

        public SeatChangedMessagePanelView()
        {
            this.logger = LogManager.GetLogger<SeatChangedMessagePanelView>();
        }

        public GameShared.Map.MapRect Rect
        {
            get { return rect; }
            set { SetProperty(ref rect, value); }
        }

        public string TitleText
        {
            get { return titleText; }
            set { SetProperty(ref titleText, value); }
        }

        public string NewOwnerName
        {
            get { return newOnwerName; }
            set { SetProperty(ref newOnwerName, value); }
        }

        public string PrevOwnerName
        {
            get { return prevOwnerName; }
            set { SetProperty(ref prevOwnerName, value); }
        }

        public BannerDesc NewOwnerBanner
        {
            get { return newOwnerBanner; }
            set { SetProperty(ref newOwnerBanner, value); }
        }

        public BannerDesc PrevOwnerBanner
        {
            get { return prevOwnerBanner; }
            set { SetProperty(ref prevOwnerBanner, value); }
        }

        public bool HasNewOwner
        {
            get
            { 
                return hasNewOwner;
            }
            set
            {
                SetProperty(ref hasNewOwner, value);
            }
        }

        public bool HasPrevOwner
        {
            get
            { 
                return hasPrevOwner;
            }
            set
            {
                SetProperty(ref hasPrevOwner, value);
            }
        }

        public SeatOfPowerMetadata Metadata
        {
            get
            {
                return metadata;
            }
            set
            {
                SetProperty(ref metadata, value);
            }
        }

        public UnityEngine.Texture2D FocusTexture
        {
            get { return focusTexture; }
            set { SetProperty(ref focusTexture, value); }
        }

        protected override void Refresh()
        {
            var message = (SoPOwnerChangedMessage)Message;
            // The direct cast throws for a message of another type; a null message returns without
            // calling base.Refresh.
            if (message == null)
            {
                return;
            }

            // get metadata
            Metadata = (GameShared.StaticDataProvider.Get<SeatOfPowerTable>()).Get((long)message.EventData.SeatID);
            
            // get new owner
            PlayerMetadata newOwner;
            // A miss is only logged and newOwner stays null, which includes the case where
            // Owner is Guid.Empty and the seat was abdicated.
            if(!message.EventData.MetaData.Owners.TryGetValue(message.EventData.Owner, out newOwner))
            {
                logger.Error("Couldn't get new owner of SoP! Owner: {0}", message.EventData.Owner);
            }
            if (newOwner != null)
                NewOwnerBanner = new BannerDesc(newOwner.Player.banner);
            
            // get previous owner
            PlayerMetadata previousOwner = null;
            // The previous owner is looked up only for a non-empty guid, and a miss is logged at
            // Debug level, unlike the Error-level log for the new owner.
            if (message.EventData.PreviousOwner != System.Guid.Empty)
            {
                if(!message.EventData.MetaData.Owners.TryGetValue(message.EventData.PreviousOwner, out previousOwner))
                {
                    logger.Debug("Couldn't get previous owner of SoP. Owner: {0}", message.EventData.PreviousOwner);
                }
                if (previousOwner != null)
                    PrevOwnerBanner = new BannerDesc(previousOwner.Player.banner);
            }

            // get title metadata
            TitleMetadata titleMetadata = (GameShared.StaticDataProvider.Get<TitleMetadataTable>()).Get((long)Metadata.OwnerTitle);

            // With no new owner, avatarInfo is the default and the male title name is used.
            Avatar avatarInfo = newOwner != null ? newOwner.Player.AvatarDescription : default(Avatar);
            // get localized titles            
            string titleString = (newOwner != null && avatarInfo.UsesFemaleTitles) ? LocalizationService.Current.Get(titleMetadata.FriendlyFemaleName) : LocalizationService.Current.Get(titleMetadata.FriendlyMaleName);
                        
            // submit localized title name
            string locTitle = LocalizationService.Current.Get("SEAT_CHANGED_MESSAGE_SEAT_TITLE");
            TitleText = string.Format(locTitle, titleString);

            // seat position info
            GameShared.SeatOfPowerTranslatedDataTable sopTab = GameShared.StaticDataProvider.Get<GameShared.SeatOfPowerTranslatedDataTable>();

            // if there isn't position metadata for the seat, default to bounds of the server
            GameShared.Map.MapRect bounds;
            // On a miss, Rect and Location are left with whatever values they already held.
            if (sopTab.TryGetRect(message.EventData.SeatID.ID, out bounds))
            {
                Rect = bounds;
                Location = new Vector2(bounds.Position.x, bounds.Position.y);
            }
            
            // The texture arrives after Refresh has returned; on failure, the image name and
            // exception are logged and FocusTexture is left unchanged.
            AssetBundleUtils.FetchAssetDeferred<Texture2D>(Metadata.Image).Then(loadedTexture => 
            {
                FocusTexture = loadedTexture;
            }).Catch(exception => 
            {
                logger.Error("Failed to load seat of power texture image {0}", Metadata.Image);
                logger.Error("{0}", exception);
            });
            
            // HasNewOwner follows the Owner guid, not the lookup: a non-empty owner missing from
            // Owners gives HasNewOwner true with an empty name.
            if (message.EventData.Owner.Equals(Guid.Empty))
            {
                HasNewOwner = false;
                NewOwnerName = string.Empty;
            }
            else
            {
                HasNewOwner = true;
                NewOwnerName = newOwner != null ? newOwner.Player.Name : string.Empty;
            }

            if (message.EventData.PreviousOwner.Equals(Guid.Empty))
            {
                HasPrevOwner = false;
                PrevOwnerName = string.Empty;
            }
            else
            {
                HasPrevOwner = true;
                // If the previous owner's lookup missed, PrevOwnerName keeps its prior value.
                if(previousOwner != null)
                {
                    PrevOwnerName = previousOwner.Player.Name;
                }
                
            }

            // Called after all seat properties are set.
            base.Refresh();
        }
    }

}
