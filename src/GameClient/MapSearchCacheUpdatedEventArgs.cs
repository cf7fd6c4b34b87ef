/*
 * Collects what changed in one map search cache update so that listeners can query it. It records
 * which layers changed, which node instance IDs changed, and a per-layer details object holding
 * the added, removed and updated map objects. Each Mark call registers the layer first, so its
 * details object exists before the object is recorded.
 */
using GameShared.Map;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameClient
{
    public class MapSearchCacheUpdatedEventArgs : EventArgs
    {
        public MapSearchCacheUpdatedEventArgs()
        {
            UpdatedLayers = new HashSet<MapLayerType>();
            UpdatedNodeIDs = new HashSet<long>();
            UpdateDetails = new Dictionary<MapLayerType, MapObjectsUpdatedEventArgs>();
        }

        /// <summary>
        /// Node IDs are stored without their layer, so WasNodeUpdated answers for all layers at
        /// once.
        /// </summary>
        private HashSet<MapLayerType> UpdatedLayers { get; set; }
        private HashSet<long> UpdatedNodeIDs { get; set; }
        private Dictionary<MapLayerType, MapObjectsUpdatedEventArgs> UpdateDetails { get; set; }

        /// <summary>
        /// The details objects are cleared but stay in the dictionary. After Clear, WasUpdated
        /// reports false for a layer, while its getters still return that layer's details rather
        /// than null.
        /// </summary>
        public void Clear()
        {
            UpdatedLayers.Clear();
            UpdatedNodeIDs.Clear();
            foreach (var args in UpdateDetails.Values)
            {
                args.Clear();
            }
        }
        
        public void AddUpdatedLayer(MapLayerType layerType)
        {
            UpdatedLayers.Add(layerType);
            
            // Details are created only on the first sighting of a layer and reused after that,
            // including across Clear calls.
            if (!UpdateDetails.ContainsKey(layerType))
            {
                UpdateDetails.Add(layerType, new MapObjectsUpdatedEventArgs(layerType));
            }
        }

        public bool WasUpdated(MapLayerType type)
        {
            return UpdatedLayers.Contains(type);
        }

        public bool WasNodeUpdated(long nodeID)
        {
            return UpdatedNodeIDs.Contains(nodeID);
        }

        public MapObjectsUpdatedEventArgs GetDetails(MapLayerType type)
        {
            // Uses the indexer, so a layer that has never been added throws KeyNotFoundException.
            // The Get methods below return null instead.
            return UpdateDetails[type];
        }

        public HashSet<IMapObject> GetAdded(MapLayerType layerType)
        {
            MapObjectsUpdatedEventArgs details;
            if (!UpdateDetails.TryGetValue(layerType, out details))
            {
                return null;
            }

            return details.Added;
        }

        public HashSet<IMapObject> GetRemoved(MapLayerType layerType)
        {
            MapObjectsUpdatedEventArgs details;
            if (!UpdateDetails.TryGetValue(layerType, out details))
            {
                return null;
            }

            return details.Removed;
        }
        
        public HashSet<IMapObject> GetUpdated(MapLayerType layerType)
        {
            MapObjectsUpdatedEventArgs details;
            if (!UpdateDetails.TryGetValue(layerType, out details))
            {
                return null;
            }

            return details.Updated;
        }

        public void MarkNodeAdded(MapLayerType type, IMapObject node)
        {
            // The layer has to be registered before GetDetails, otherwise the lookup would throw
            // for a layer seen for the first time.
            AddUpdatedLayer(type);
            AddUpdatedNode(node.InstanceID);
            MapObjectsUpdatedEventArgs details = GetDetails(type);
            details.MarkAdded(node);
        }

        private void AddUpdatedNode(long instanceID)
        {
            UpdatedNodeIDs.Add(instanceID);
        }

        public void MarkNodeRemoved(MapLayerType type, IMapObject node)
        {
            AddUpdatedLayer(type);
            AddUpdatedNode(node.InstanceID);
            MapObjectsUpdatedEventArgs details = GetDetails(type);
            details.MarkRemoved(node);
        }

        public void MarkNodeUpdated(MapLayerType type, IMapObject node)
        {
            AddUpdatedLayer(type);
            AddUpdatedNode(node.InstanceID);
            MapObjectsUpdatedEventArgs details = GetDetails(type);
            details.MarkUpdated(node);
        }
    }
}
