/*
 * A terrain tile value stored as a struct: its terrain type, optional display tile, override flag,
 * instance ID, and a 1 by 1 rectangle giving its map position. Serialization is handled by
 * TerrainTileJsonConverter, with the terrain type, display tile and flag marked as T, D and O; the
 * position is set afterwards through SetPosition. Equality compares all five parts, and the hash
 * is an XOR of their hashes, cached when the tile is built or positioned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace GameShared.Map {

    [JsonObject(MemberSerialization.OptIn)]
    [JsonConverter(typeof(TerrainTileJsonConverter))]
    public struct SerializableTerrainTile : ITerrainTile, IMapObject, IRectBounded, IEquatable<SerializableTerrainTile> {

        #region SerializableTerrainTileEqualityComparer
        private class SerializableTerrainTileEqualityComparer : IEqualityComparer<SerializableTerrainTile> {
            /// <summary>
            /// Delegates to the struct's own Equals and cached hash, so it follows the same rules.
            /// </summary>
            public bool Equals(SerializableTerrainTile x, SerializableTerrainTile y) => x.Equals(y);
            public int GetHashCode(SerializableTerrainTile obj) => obj.GetHashCode();
        }
        #endregion

        #region Statics
        public static IEqualityComparer<SerializableTerrainTile> EqualityComparer = new SerializableTerrainTileEqualityComparer();
        /// <summary>
        /// No constructor runs for the default value, so its cached hash is 0, its display tile is
        /// null and its TypeID is DataID.Invalid.
        /// </summary>
        public static SerializableTerrainTile Empty = default(SerializableTerrainTile);
        #endregion

        [JsonProperty(PropertyName = "T")]
        private int Val { get { return (int)_terrainType; } }
        TerrainType _terrainType;
        public TerrainType Type
        {
            get { return _terrainType; }
            private set { _terrainType = value; }
        }
        
        /// <summary>
        /// The hash is computed in the constructor and in SetPosition; the InstanceID and
        /// IsOverride setters change fields without updating it, so equal tiles can hash
        /// differently.
        /// </summary>
        int hashCode;

        [JsonProperty("D")]
        public TerrainDisplayTile DisplayTile
        {
            get { return displayTile; }
            set { displayTile = value; }
        }
        TerrainDisplayTile displayTile;


        [JsonProperty(PropertyName = "O")]
        public bool IsOverride { get; set; }

        public DataID TypeID
        {
            get
            {
                if (DisplayTile == null)
                {
                    return DataID.Invalid;
                }
                return DisplayTile.TileDID;
            }
        }

        public MapRect Extents { get { return rect; } }

        public long InstanceID { get; set; }

        MapRect rect;


        /// <summary>
        /// Because this is a struct method, it changes the tile in place only when called on a
        /// variable or array element, not on a copy.
        /// </summary>
        public void SetPosition(MapCoord pos)
        {
            rect = new MapRect(pos, 1, 1);
            hashCode = (
                _terrainType.GetHashCode() ^
                InstanceID.GetHashCode() ^
                rect.GetHashCode() ^
                (displayTile != null ? displayTile.GetHashCode() : 0) ^
                IsOverride.GetHashCode()
            );
        }

        public SerializableTerrainTile(TerrainType type, MapCoord position) :
            this(type, null, new MapRect(position, 1, 1), 0, false)
        {
        }

        /// <summary>
        /// Leaves the rect at its default and the instance ID at 0, for callers that set the
        /// position later with SetPosition.
        /// </summary>
        public SerializableTerrainTile(TerrainType type, TerrainDisplayTile displayTile, bool isOverride) :
            this(type, displayTile, default(MapRect), 0, isOverride)
        {
        }

        public SerializableTerrainTile(TerrainType type, TerrainDisplayTile displayTile, MapRect rect, long instanceId, bool isOverride) {
            _terrainType = type;
            this.InstanceID = instanceId;

            this.rect = rect;
            this.displayTile = displayTile;
            this.IsOverride = isOverride;

            this.hashCode = (
                _terrainType.GetHashCode() ^
                InstanceID.GetHashCode() ^
                rect.GetHashCode() ^
                (displayTile != null ? displayTile.GetHashCode() : 0) ^
                IsOverride.GetHashCode()
            );
        }

        /// <summary>
        /// These return modified copies that keep position and instance ID and recompute the hash.
        /// </summary>
        public SerializableTerrainTile WithIsOverride(bool value) => new SerializableTerrainTile(_terrainType, displayTile, rect, InstanceID, value);
        public SerializableTerrainTile WithDisplayTile(TerrainDisplayTile displayTile) => new SerializableTerrainTile(_terrainType, displayTile, rect, InstanceID, IsOverride);


        
        public override bool Equals(object obj)
        {
            return obj is SerializableTerrainTile && Equals((SerializableTerrainTile)obj);
        }

        /// <summary>
        /// The display tile is compared by reference, and TerrainDisplayTile does not override
        /// equality, so two display tiles with the same TileDID still make the tiles unequal.
        /// </summary>
        public bool Equals(SerializableTerrainTile other)
        {
            return _terrainType == other._terrainType &&
                InstanceID == other.InstanceID &&
                rect == other.rect &&
                displayTile == other.displayTile &&
                IsOverride == other.IsOverride;
        }

        public override int GetHashCode()
        {
            return hashCode;
        }
    }
}
