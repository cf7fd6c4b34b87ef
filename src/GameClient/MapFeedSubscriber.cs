/*
 * Base for subscribers to the live map feed, named "map:{mapID}". Subscribe waits for the map
 * search cache's initial load before sending anything. It then subscribes this subscriber's single
 * category over a search area expanded around the player's home location. Subclasses supply the
 * category and the event handlers.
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
    public abstract class MapFeedSubscriber : NamedFeedSubscriber
    {
        private const string FeedNameFormat = "map:{0}";

        /// <summary>
        /// The initializer writes the field directly, so FeedName is not derived from -1; FeedName
        /// is set only once MapChanged runs.
        /// </summary>
        private long mapID = -1;

        public long MapID
        {
            get { return mapID; }
            private set
            {
                mapID = value;
                // With mapID 12, for example, FeedName becomes "map:12".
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

            log.Info("{0} feed requested connection with CommandID {1}", FeedName, cmdId);

            var mapCache = ServiceProvider.Current.GetRequiredService<MapSearchCache>();
            // The search area needs the cache loaded, so the subscribe call is deferred until
            // InitialLoadPromise resolves. The command ID is still returned immediately.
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
            // Unsubscribing sends only the category, with no search area.
            ServiceProvider.Current.GetRequiredService<IMapService>().UnsubscribeFromMapFeedDeferred(cmdId, categories)
                .Catch(ex =>
                {
                    log.Error("Failed to unsubscribe from MapFeed! {0}", ex.Message);
                });

            return cmdId;
        }
    }
}
