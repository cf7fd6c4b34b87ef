/*
 * Indicator that shows a level number and attaches to LevelIndicatorAttachmentPoint markers. By
 * default the level is the owner's home level, looked up in MapObjectMetadataCache by the node's
 * owner ID; subclasses override ConfigureLevel to read it from the node or from elsewhere.
 * Clearing the map object resets the level to zero.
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

namespace GameClient.Map
{
    public class LevelIndicatorView : IndicatorView<LevelIndicatorAttachmentPoint>
    {
        int level;
        public LevelIndicatorView()
        {
        }

        public int Level
		{
			get
			{
				return level;
			}
			set
			{
				SetProperty(ref level, value, "Level");
			}
		}

        protected virtual void ConfigureLevel()
        {
            // The cast throws if the map object does not implement IOwnedMapNode.
            IOwnedMapNode node = (IOwnedMapNode)MapObject;
            Level = GetLevelFromCache(node);
        }

        protected int GetLevelFromCache(IOwnedMapNode ownedMapNode)
        {
            return GetLevelFromCache(ownedMapNode.Owner);
        }

        protected int GetLevelFromCache(Guid ownerID)
        {
            MapObjectMetadataCache mapMetadata = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();
            PlayerMetadata playerMetadata;
            // An unknown owner logs a warning and yields level zero rather than failing.
            if (!mapMetadata.TryGetOwnerMetadata(ownerID, out playerMetadata))
            {
                Log.Warn("No player metadata found for player: {0}", ownerID);
                return 0;
            }
            else
            {
                return playerMetadata.Home.Level;
            }
        }

        protected int GetLevelFromMapNode(IMapObject node)
        {
            ILeveledMapNode mapNode = (ILeveledMapNode)node;
            return mapNode.Level;
        }

        protected override void HandleMapObjectChanged()
        {
            // A null map object is handled here, so ConfigureLevel overrides can assume MapObject
            // is set.
            if (MapObject == null)
            {
                Level = 0;
                return;
            }
            ConfigureLevel();
        }
    }
}
