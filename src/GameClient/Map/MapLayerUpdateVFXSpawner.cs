using Turbine;
using GameShared.Map;

namespace GameClient.Map
{
    /// <summary>
    /// Base class for matching a VFX prefab to a given map layer's update events.
    /// </summary>
    public abstract class MapLayerUpdateVFXSpawner : EventBasedObjectSpawner
    {
        /// <summary>
        /// Subscribes to the target layer's update events.
        /// </summary>
        protected override void SetUp()
        {
            // The model is cached here for TearDown, which looks the layer up again instead of
            // keeping the instance it subscribed to.
            MapModel = ServiceProvider.Current.GetService<CombatMapModel>();
            IUpdateNotifierMapLayer layer;
            // A missing layer is not an error; the spawner just receives no updates.
            if (!TryGetLayer(out layer))
            {
                return;
            }
            layer.Updated += OnMapObjectsUpdated;
        }

        /// <summary>
        /// Unsubscribes from the target layer's update events.
        /// </summary>
        protected override void TearDown()
        {
            IUpdateNotifierMapLayer layer;
            // If the layer is gone by now there is nothing to unsubscribe from, so this returns
            // quietly.
            if (!TryGetLayer(out layer))
            {
                return;
            }
            layer.Updated -= OnMapObjectsUpdated;
        }

        /// <summary>
        /// Tries to get the desired map layer.
        /// </summary>
        /// <param name="result">The result: the layer on success, null on failure.</param>
        /// <returns>True if the layer was found and succesfully cast, false otherwise.</returns>
        private bool TryGetLayer(out IUpdateNotifierMapLayer result)
        {
            IMapLayer tmpLayer;
            ILayeredMap layeredMap = MapModel.LayeredMap;
            if (layeredMap == null)
            {
                // A missing layered map is thrown as an error, unlike a missing layer, which only
                // returns false.
                throw new System.NullReferenceException("Error: no layered map found.");
            }
            if (!layeredMap.TryGetLayer(LayerType, out tmpLayer))
            {
                result = null;
                return false;
            }
            // A direct cast, so a layer of this type that does not implement
            // IUpdateNotifierMapLayer throws InvalidCastException rather than returning false.
            result = (IUpdateNotifierMapLayer)tmpLayer;
            return true;
        }

        /// <summary>
        /// Defines the target layer for Unity event subscriptions.
        /// </summary>
        protected abstract MapLayerType LayerType { get; }

        /// <summary>
        /// Tries to parse the update event and spawns VFX on updates.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="changedObjects">Arguments containing the updated map objects.</param>
        protected abstract void OnMapObjectsUpdated(object sender, MapObjectsUpdatedEventArgs changedObjects);

        /// <summary>
        /// Cached combat map model used to look up map layers.
        /// </summary>
        protected CombatMapModel MapModel { get; private set; }
    }
}
