/*
 * Level indicator for a seat of power, whose level follows the current owner's home level. Attach
 * looks up the seat in MapSearchCache, gets or creates its model entry, queues it for a request,
 * subscribes to the entry's updates, and computes the level once; each later update recomputes it.
 * Without an entry or an owner, the level falls back to the seat table's default, or to zero if
 * the type is not listed. Detach unsubscribes before running the base detach.
 */
using UnityEngine;
using GameClient;
using Turbine;
using Turbine.Unity;
using GameClient.Map;
using Turbine.Bindings;
using GameShared;
using Turbine.Logging;
using GameShared.Player;
using GameShared.Map;
using GameClient.SeatsOfPower;
using System;
using GameClient.Allegiance;
using UnityEngine.UI;

namespace GameClient.Map
{
    public class LevelIndicatorSoPView : LevelIndicatorView
    {
        SeatsOfPowerModelEntry seatEntry;
        public LevelIndicatorSoPView()
        {
        }

        public override void Attach(IMapObject mapObject, GameObject displayedObject)
        {
            // The base attach runs first so that MapObject is set; on a first attach this also
            // triggers ConfigureLevel before seatEntry exists, which yields the fallback level.
            base.Attach(mapObject, displayedObject);
            MapSearchCache searchCache = ServiceProvider.Current.GetRequiredService<MapSearchCache>();
            SeatOfPowerNode node;
            if (!searchCache.TryGetSeatOfPower(MapObject.InstanceID, out node))
            {
                Log.Error("Trying to get a Seat of power but no node is exists for ID: {0}", MapObject.InstanceID);
                // If the lookup fails, the indicator keeps its fallback level and no update
                // subscription is made.
                return;
            }
            SeatsOfPowerModel model = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();
            seatEntry = model.GetOrCreateEntry(node.TypeID);
            model.AddSeatToBackOfRequestList(seatEntry.SeatID);
            seatEntry.OnUpdated += SeatsOfPowerModelEntry_OnUpdated;
            // Called directly so the level reflects the entry's current owner without waiting for
            // the next update.
            SeatsOfPowerModelEntry_OnUpdated(null);
        }

        public override void Detach()
        {
            if (seatEntry != null)
            {
                seatEntry.OnUpdated -= SeatsOfPowerModelEntry_OnUpdated;
            }
            base.Detach();
        }

        void SeatsOfPowerModelEntry_OnUpdated(SeatsOfPowerModelEntry seatEntry)
        {
            ConfigureLevel();
        }

        protected override void ConfigureLevel()
        {
            // An empty owner GUID means the seat currently has no owner.
            if (seatEntry == null || seatEntry.OwnerIID == Guid.Empty)
            {
                SetFallbackLevel();
            }
            else
            {
                Level = GetLevelFromCache(seatEntry.OwnerIID);
            }
        }

        void SetFallbackLevel()
        {
            SeatOfPowerMetadata metadata;
            if (StaticDataProvider.Get<SeatOfPowerTable>().TryGet(MapObject.TypeID, out metadata))
            {
                Level = metadata.DefaultLevel;
            }
            else
            {
                Level = 0;
            }
        }
    }
}
