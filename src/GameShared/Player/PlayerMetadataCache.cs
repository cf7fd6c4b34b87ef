/*
 * Keeps one PlayerMetadata per player id and brings the cache in line with each full snapshot
 * passed to ReplaceMetadataCache. Ids already held are updated in place through Replace. New ids
 * are added. Ids missing from the snapshot are dropped.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace GameShared.Player
{
    public class PlayerMetadataCache
    {
        private Dictionary<Guid, PlayerMetadata> playerMetadata = new Dictionary<Guid, PlayerMetadata>();
        private List<Guid> itemsToRemove = new List<Guid>();

        public IEnumerable<Guid> ListOfOwners
        {
            get
            {
                return playerMetadata.Keys;
            }
        }

        public void ReplaceMetadataCache(Dictionary<Guid, PlayerMetadata> newMetadata)
        {
            foreach (var player in newMetadata)
            {
                if (playerMetadata.ContainsKey(player.Key))
                {
                    playerMetadata[player.Key].Replace(player.Value);
                }
                else
                {
                    // Stores the snapshot's own object, so later updates for this id change that
                    // same object.
                    playerMetadata.Add(player.Key, player.Value);
                }
            }
            // Removals are collected first and applied afterwards, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            foreach (var player in playerMetadata)
            {
                if (!newMetadata.ContainsKey(player.Key))
                {
                    itemsToRemove.Add(player.Key);
                }
            }
            foreach (var player in itemsToRemove)
            {
                playerMetadata.Remove(player);
            }
            itemsToRemove.Clear();
        }

        public bool TryGetMetadata(Guid player, out PlayerMetadata result)
        {
            return playerMetadata.TryGetValue(player, out result);
        }

    }
}
