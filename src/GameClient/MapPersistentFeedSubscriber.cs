/*
 * Base for persistent map-feed subscribers, named "map:{mapID}:persistent". Subscribe waits for
 * the map search cache's initial load before sending anything. It then subscribes this
 * subscriber's single category over a search area around the player's home location. The command
 * ID is returned before that request is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using FeedServiceClient;
using GameShared.Map;
using MapServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    public abstract class MapPersistentFeedSubscriber : NamedFeedSubscriber
    {
        private const string FeedNameFormat = "map:{0}:persistent";

        /// <summary>
        /// FeedName is not derived from this initial -1, because only the setter builds the name;
        /// it is first set when MapChanged runs.
        /// </summary>
        private long mapID = -1;

        public long MapID
        {
            get { return mapID; }
            private set
            {
                mapID = value;
                // With mapID 12, for example, FeedName becomes "map:12:persistent".
                FeedName = string.Format(FeedNameFormat, mapID);
            }
        }

        public void MapChanged(long mapID)
        {
            MapID = mapID;
        }

        public override Guid Subscribe()
        {
            var cmdId = Guid.NewGuid();

            log.Info("{0} feed requested connection with Guid {1}", FeedName, cmdId.ToString());

            var mapCache = ServiceProvider.Current.GetRequiredService<MapSearchCache>();
            // The subscribe request is chained on InitialLoadPromise, because ExpandSearchArea
            // needs the loaded cache.
            mapCache.InitialLoadPromise.ThenWaitFor(() =>
            {
                var searchArea = mapCache.ExpandSearchArea(PlayerModel.Current.MapHome.location);
                var categories = new List<string>(1) { this.Category };
                return ServiceProvider.Current.GetRequiredService<IMapService>().SubscribeToMapFeedDeferred(cmdId, categories, searchArea);
            })
            .Catch(ex =>
            {
                log.Error("Failed To Subscribe to MapFeed! {0}", ex.Message);
            });

            return cmdId;
        }

        public override Guid Unsubscribe()
        {
            var cmdId = Guid.NewGuid();

            List<string> categories = new List<string>(1) { this.Category };
            // Only the category is sent when unsubscribing; the search area used at subscribe time
            // is not repeated.
            ServiceProvider.Current.GetRequiredService<IMapService>().UnsubscribeFromMapFeedDeferred(cmdId, categories)
                .Catch(ex =>
                {
                    log.Error("Failed to unsubscribe from MapFeed! {0}", ex.Message);
                });

            return cmdId;
        }
    }
}
