using System;
using GameClient.Allegiance;
using GameClient.SeatsOfPower;
using GameShared;
using GameShared.Map;
using Turbine;

namespace GameClient
{
    public class NodeTypeLookupService
    {
        /// <summary>
        /// Locations with y above this value are rejected by IsLocationValid, so 2227 is still
        /// valid and 2228 is not.
        /// </summary>
        public const int MAXYCOORDINATE = 2227;

        /// <summary>
        /// Given a map node, returns the exact node type of the node. This method handles different node types' caveats and
        /// rules for proper node type determination
        /// </summary>
        /// <param name="mapNode">The node whos type is to be determined. If this is null, the method will attempt to determine the
        /// node type by the given terrainObject instead</param>
        /// <param name="terrainObject">The terrain object found on the location. This is required for determining the node type if
        /// the given mapNode is null, as well as for determining if the location is valid for placing a node</param>
        /// <param name="location">The desired location for the node. This is required for determining the node type if the given
        /// mapNode is null, as well as for determining if the location is valid for placing a node</param>
        /// <returns></returns>
        public NodeTypeMetadata GetNodeTypeForNodeObject(IMapObject mapNode, IMapObject terrainObject, MapCoord? location)
        {
            // The table is fetched before the null-node branch but only null-checked after it, so
            // the empty-location path reads it unchecked.
            NodeToTypeTable nodeToTypeTable = StaticDataProvider.Get<NodeToTypeTable>();

            if (mapNode == null) //Not all locations have nodes. In this case, we can use the information we have about the terrain and location to figure out if its a valid placement and how to display it
            {
                // Without a location neither validity nor fallback type can be worked out, so no
                // metadata is returned.
                if (!location.HasValue || !location.HasValue)
                {
                    return null;
                }

                if (IsLocationValid(terrainObject, location)) // Valid spot we can place something
                {
                    return GetNodeType(nodeToTypeTable.FallbackValue);
                }

                return GetNodeType(nodeToTypeTable.Disabled);
            }

            // A missing table is a data setup error and stops lookup for any real node.
            if (nodeToTypeTable == null)
            {
                throw new Exception("NodeToTypeTable not found");
            }

            NodeToType nodeToType = nodeToTypeTable.Get(mapNode.TypeID);
            if (nodeToType == null)
            {
                // Only UnknownNode may lack a table entry; any other node type without one is
                // treated as bad data and throws.
                if (!(mapNode is UnknownNode))
                {
                    throw new Exception("NodeToType does not exist in NodeToTypeTable for type ID " + mapNode.TypeID);
                }

                return GetNodeType(nodeToTypeTable.Unknown);
            }

            DataID nodeTypeDataId = nodeToType.NodeType;
            NodeTypeFilterTable nodeTypeFilterTable = StaticDataProvider.Get<NodeTypeFilterTable>();
            NodeTypeFilter filter = nodeTypeFilterTable.Get(nodeTypeDataId);

            // A filter entry means the displayed type depends on the viewer's relationship to the
            // owner rather than a fixed type.
            if (filter != null) // Node type that requires special filtering
            {
                SeatOfPowerNode sopNode = mapNode as SeatOfPowerNode;
                // Seats of power are checked before the generic owned case because their owner
                // comes from SeatsOfPowerModel when it has an entry.
                if (sopNode != null) //unique case only for SeatOfPowerNode
                {
                    return GetNodeType(sopNode, filter);
                }
                IOwnedMapNode ownedNode = mapNode as IOwnedMapNode; //Note: This is a relatively generic case that should cover most types of nodes
                // Nodes with a filter but no ownership are always shown as enemy.
                if (ownedNode == null)
                {
                    return GetNodeType(filter.Enemy);
                }
                return GetNodeType(ownedNode.Owner, ownedNode.AllegianceId, filter);

            }
            else // Generic Node
            {
                return GetNodeType(nodeTypeDataId);
            }
        }

        private NodeTypeMetadata GetNodeType(Guid owner, Guid allegiance, NodeTypeFilter filter)
        {
            AllegianceModel allegianceModel = ServiceProvider.Current.GetRequiredService<AllegianceModel>();
            // The relationship to the local player decides which filter slot is used.
            AlignmentToPlayer alignment = allegianceModel.GetRelationshipToMyPlayer(owner, allegiance);      // Owner or Allegiance only use the alignment type of the allegiance since it will either be an allegaince, or will be defaulted to 0000...
            return GetNodeType(alignment, filter);                                                          // so it doesnt matter which one we use, but for consistency, we should probably always use whichever is right
        }

        private NodeTypeMetadata GetNodeType(SeatOfPowerNode sopNode, NodeTypeFilter filter)
        {
            SeatOfPowerMetadata metadata = StaticDataProvider.Get<SeatOfPowerTable>().Get(sopNode.TypeID.ID);

            // Seats not interactable on the map show as disabled whatever their owner.
            if (!metadata.InteractableOnMap)
            {
                return GetNodeType(filter.Disabled);
            }

            SeatsOfPowerModel seatModel = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();
            SeatsOfPowerModelEntry entry;
            // Without a live model entry, the owner and allegiance stored on the node itself are
            // used.
            if (!seatModel.TryGetEntry(sopNode.TypeID, out entry))
            {
                return GetNodeType(sopNode.Owner, sopNode.AllegianceId, filter);
            }

            return GetNodeType(entry.OwnerIID, entry.AllegianceID, filter);
        }

        private NodeTypeMetadata GetNodeType(DataID did)
        {
            NodeTypeMetadataTable nodeTypeMetadataTable = StaticDataProvider.Get<NodeTypeMetadataTable>();
            return nodeTypeMetadataTable.Get(did);
        }

        private NodeTypeMetadata GetNodeType(AlignmentToPlayer alignment, NodeTypeFilter filter)
        {
            NodeTypeMetadataTable nodeTypeMetadataTable = StaticDataProvider.Get<NodeTypeMetadataTable>();

            switch (alignment)
            {
                case AlignmentToPlayer.Neutral:
                    return nodeTypeMetadataTable.Get(filter.Neutral);
                case AlignmentToPlayer.Mine:
                    return nodeTypeMetadataTable.Get(filter.Mine);
                case AlignmentToPlayer.Enemy:
                    return nodeTypeMetadataTable.Get(filter.Enemy);
                case AlignmentToPlayer.Friendly:
                    return nodeTypeMetadataTable.Get(filter.Friendly);
            }

            // Any alignment not listed above falls back to the enemy display.
            return nodeTypeMetadataTable.Get(filter.Enemy);
        }


        public bool IsLocationValid(IMapObject terrainObject, MapCoord? location)
        {
            // Validity needs both terrain and a location; missing either makes the spot invalid.
            if (terrainObject == null || !location.HasValue || !location.HasValue)
            {
                return false;
            }

            // Note: Checking terrain type is done first before y coord. If we are invalid and over Y, it should message the terrain type as opposed to y coordinate. In case those two collide
            if (TerrainTileMetadataTable.IsTileALedge(terrainObject))
            {
                return false;
            }

            if (TerrainTileMetadataTable.IsTileWater(terrainObject))
            {
                return false;
            }

            if (location.Value.y > MAXYCOORDINATE)
            {
                return false;
            }

            return true;
        }
    }
}
