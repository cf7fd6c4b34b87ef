/*
 * Models one map node from the map service as a change-notifying object. Json.NET fills the
 * private tagged fields directly, while the public properties read them and route writes through
 * SetProperty. GetAssociatedMapLayer decides which map layer the node belongs to from its node
 * definition. It checks reserved ids first and then two static data tables.
 */
using Newtonsoft.Json;
using System;
using GameShared;
using GameShared.Combat;
using GameShared.Map;
using Turbine.ComponentModel;

namespace MapServiceClient
{
   // Serializable response base
    public class MapResponseNode : NotificationObject
    {
        /// <summary>
        /// Because the JSON attribute sits on the field, deserialization writes the field without
        /// going through the setter, so it raises no change notification.
        /// </summary>
        [JsonProperty("node_id")]
        private long id;
        public long ID
        {
            get { return id; }
            set { SetProperty(ref id, value, "ID"); }
       }

        [JsonProperty("node_def")]
        private DataID def;
        public DataID Def
        {
            get { return def; }
            set { SetProperty(ref def, value, "Def"); }
        }

        /// <summary>
        /// NullValueHandling.Ignore skips JSON nulls when reading, leaving the field as it was, and
        /// omits the field when writing it while it is null.
        /// </summary>
        [JsonProperty("level", NullValueHandling = NullValueHandling.Ignore)]
        private int? level;
        public int? Level
        {
            get { return level; }
            set { SetProperty(ref level, value, "Level"); }
        }

        // Resource specific stuff.
        [JsonProperty("quantity", NullValueHandling = NullValueHandling.Ignore)]
        private long? quantity;
        public long? Quantity
        {
            get { return quantity; }
            set { SetProperty(ref quantity, value, "Quantity"); }
        }
        /// <summary>
        /// This field is not nullable, so there is never a null to omit when writing. A null or
        /// missing value on reading leaves it at default(DateTime).
        /// </summary>
        [JsonProperty("quantity_updated", NullValueHandling = NullValueHandling.Ignore)]
        private DateTime quantityUpdatedTime;
        public DateTime QuantityUpdatedTime
        {
            get { return quantityUpdatedTime; }
            set { SetProperty(ref quantityUpdatedTime, value, "QuantityUpdatedTime"); }
        }

        [JsonProperty("change_rate", NullValueHandling = NullValueHandling.Ignore)]
        private double? changeRatePerSecond; // Rate that resources change at in amount per second.
        public double? ChangeRatePerSecond
        {
            get { return changeRatePerSecond; }
            set { SetProperty(ref changeRatePerSecond, value, "QuantityChangeRatePerSecond"); }
        }

        [JsonProperty("change_rate_start", NullValueHandling = NullValueHandling.Ignore)]
        private DateTime? changeRateStart;
        public DateTime? ChangeRateStart
        {
            get { return changeRateStart; }
            set { SetProperty(ref changeRateStart, value, "ChangeRateStart"); }
        }

        [JsonProperty("change_rate_end", NullValueHandling = NullValueHandling.Ignore)]
        private DateTime? changeRateEnd;
        public DateTime? ChangeRateEnd
        {
            get { return changeRateEnd; }
            set { SetProperty(ref changeRateEnd, value, "ChangeRateEnd"); }
        }

        [JsonProperty("owner_id", NullValueHandling = NullValueHandling.Ignore)]
        private Guid? owner;
        public Guid? Owner
        {
            get { return owner; }
            set { SetProperty(ref owner, value, "Owner"); }
        }

        [JsonProperty("location")]
        [JsonConverter(typeof(MapRectIntegerJsonConverter))]
        private MapRect location;
        public MapRect Location
        {
            get { return location; }
            set { SetProperty(ref location, value, "Location"); }
        }

        /// <summary>
        /// Gets the Map Layer that this node should be placed in
        /// </summary>
        public MapLayerType GetAssociatedMapLayer()
        {
            // player generic keep
            if (this.Def.Equals(ReservedDataID.PlayerCastle))
                return MapLayerType.PlayerKeep;

            // player generic camp
            if (this.Def.Equals(ReservedDataID.PlayerCamp))
                return MapLayerType.PlayerCamp;

            // Monster Camp
            PvEMonsterDef monsterCamp = StaticDataProvider.Get<MonstersTable>().Get((long)this.Def);
            // Checks run in order and the first match returns. A reserved player def never reaches
            // the tables, and a def found among monsters is never checked against the seat of
            // power table.
            if (monsterCamp != null)
                return MapLayerType.MonsterCamp;

            // seat of power
            SeatOfPowerMetadata metadata;
            // A def missing from both reserved ids and both tables falls through to the plain
            // Exception below, so callers must be ready for this method to throw.
            if (StaticDataProvider.Get<SeatOfPowerTable>().TryGet(this.Def, out metadata) == true)
                return MapLayerType.SeatOfPower;

            // This should never happen
            throw new Exception(string.Format("Error: cannot find a map layer for node def: {0}", this.Def));
        }

        public override string ToString()
        {
            // Formats id, def and location, relying on the ToString of DataID and MapRect.
            return string.Format("Map Node ID {0}, Type {1}, At {2}", ID, Def, Location);
        }
    }
}
