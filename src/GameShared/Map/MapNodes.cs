using System;
using Newtonsoft.Json;
using GameShared.Map;

namespace GameShared.Map
{
    /// <summary>
    /// Defines an object on the map.
    /// </summary>
    public interface IMapObject : IRectBounded
    {
        /// <summary>
        /// The instance ID of this object uniquely identifies this map object over the network
        /// </summary>
        long InstanceID { get; set; }
        /// <summary>
        /// The data type of the object, as distinct from its instance.
        /// </summary>
        DataID TypeID { get; }
    }

    /// <summary>
    /// An interface defining a map node object. A map node by definition has math coordinates and can be serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public interface IMapNode : IMapObject, IRectBounded
    {
        /// <summary>
        /// The JSON names here are part of the wire format, so renaming one breaks stored and sent
        /// data.
        /// </summary>
        [JsonProperty("node_id")]
        long InstanceID { get; }

        [JsonProperty("node_def")]
        DataID TypeID { get; }

        /// <summary>
        /// The extents are written through the integer rect converter.
        /// </summary>
        [JsonProperty("location")]
        [JsonConverter(typeof(MapRectIntegerJsonConverter))]
        MapRect Extents { get; set; }
    }

    public interface ILeveledMapNode : IMapNode
    {
        /// <summary>
        /// The level which tells us who can occupy and who cannot occupy.
        /// </summary>
        [JsonProperty("level")]
        int Level { get; set; }
    }

    /// <summary>
    /// The owner is omitted from JSON when it is null.
    /// </summary>
    public interface IOwnedMapNode : IMapNode
    {
        [JsonProperty("owner_id", NullValueHandling = NullValueHandling.Ignore)]
        Guid Owner { get; set; }

        /// <summary>
        /// This has no JsonProperty, so it is not part of the node JSON.
        /// </summary>
        Guid AllegianceId { get; }
    }

    /// <summary>
    /// Interface for nodes with a quantity and a change rate.
    /// </summary>
    public interface IQuantifiedMapNode : IMapNode
    {
        /// <summary>
        /// When the quantity is updated
        /// </summary>
        [JsonProperty("quantity_updated")]
        DateTime QuantityUpdatedTime { get; set; }

        /// <summary>
        /// How many units per second change
        /// </summary>
        [JsonProperty("change_rate")]
        double ChangeRatePerSecond { get; set; }

        //When did the change rate start
        [JsonProperty("change_rate_start")]
        DateTime ChangeRateStart { get; set; }

        //When should the change rate stop
        [JsonProperty("change_rate_end")]
        DateTime ChangeRateEnd { get; set; }

        /// <summary>
        /// How many units this contains
        /// </summary>
        [JsonProperty("quantity")]
        long Quantity { get; set; }

        /// <summary>
        /// The most amount this can contain
        /// </summary>
        [JsonProperty("maximum")]
        long MaxQuantity { get; set; }
    }
}
