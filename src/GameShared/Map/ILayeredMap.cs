using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using System.Collections.Generic;

namespace GameShared.Map
{
    /// <summary>
    /// GetLayer throws for a missing type, while TryGetLayer returns false, so use TryGetLayer when
    /// a layer may be absent.
    /// </summary>
    public interface ILayeredMap
    {
        /// <summary>
        /// Gets the rect that defines the bounds of this map
        /// </summary>
        MapRect Extents { get; }

        /// <summary>
        /// Gets a map layer by type. If the given layer type does not exist this will throw an exception
        /// </summary>
        IMapLayer GetLayer( MapLayerType type );

        /// <summary>
        /// Used to try and retrieve a map layer with the given type, returns false if no such layer exists
        /// </summary>
        bool TryGetLayer( MapLayerType type, out IMapLayer layer );

        /// <summary>
        /// Returns an enumerable list of all the layer types this map contains
        /// </summary>
        IEnumerable<MapLayerType> GetLayerTypes();
    }

    /// <summary>
    /// The Deferred calls load chunks. GetLoadedObjectsInArea returns only what is already in
    /// memory. Passing a list to fill avoids allocating a new one.
    /// </summary>
    public interface IMapLayer
    {
        /// <summary>
        /// Gets the rect that defines the bounds of this map layer
        /// </summary>
        MapRect Extents { get; }

        /// <summary>
        /// Ensures a rect of the map is loaded, returns a promise for when the loading has been completed
        /// </summary>
        IPromise LoadDeferred( MapRect rect );

        /// <summary>
        /// Gets any objects found at the given coord, promises an empty enumerable if none is found
        /// </summary>
        IPromise<IEnumerable<IMapObject>> GetObjectsAtDeferred( MapCoord coord, IList<IMapObject> listToFill = null );

        /// <summary>
        /// Gets a list of the objects contained within the given rect in the query, will load all relevant chunks in memory
        /// </summary>
        IPromise<IEnumerable<IMapObject>> GetObjectsInAreaDeferred( MapRect rect, IList<IMapObject> listToFill = null );

        /// <summary>
        /// Gets a list of any already loaded objects in the given rect.
        /// </summary>
        IEnumerable<IMapObject> GetLoadedObjectsInArea( MapRect rect, IList<IMapObject> listToFill = null );
    }
    
    /// <summary>
    /// defines a layeredmap that can be modified. implementers of this interface should only hold write-locked or preloadable layers
    /// </summary>
    public interface IModifiableLayeredMap : ILayeredMap
    {
        /// <summary>
        /// Returns the editable form of a layer.
        /// </summary>
        GameShared.MapGeneration.IModifiableMapLayer GetModifiableLayer(MapLayerType type);

        void WriteStaticData();
    }
}
