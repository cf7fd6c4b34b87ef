/*
 * Keeps a per-owner PlayerMetadata cache that each incoming MetadataSet replaces, and tells
 * subscribers which owner IDs were added, removed or changed. ReplaceCachedData compares the new
 * owner dictionary with the cache before swapping it in, then raises Updated with a single reused
 * event-args object. The two lookup methods read straight from the cache.
 */
using System;
using System.Collections.Generic;
using GameShared.Player;

namespace GameShared.Map
{
	public class BaseMapMetadataCache : IMapMetadataCache
	{
		PlayerMetadataCache OwnerMetadataCache { get; set; }
		public event EventHandler<MapMetadataUpdatedEventArgs> Updated;
		readonly MapMetadataUpdatedEventArgs updatedEventArgs = new MapMetadataUpdatedEventArgs();

		public BaseMapMetadataCache()
		{
			OwnerMetadataCache = new PlayerMetadataCache();
		}

		public void ReplaceCachedData(MetadataSet mapMetadata)
		{
			if (mapMetadata == null)
			{
				return;
			}

			var owners = mapMetadata.Owners;
			if (owners == null)
			{
				// A null owner map is treated as empty, so every cached owner is reported as
				// removed and the cache is replaced with an empty map.
				owners = new Dictionary<Guid, PlayerMetadata>();
			}

			if (Updated != null)
			{
				PopulateEventArgs(owners);
			}

			// The diff has to be built before this call, because afterwards the cache no longer
			// holds the old entries to compare against.
			OwnerMetadataCache.ReplaceMetadataCache(owners);

			Updated?.Invoke(this, updatedEventArgs);
		}

		// Fill in which entries were added/removed/updated
		private void PopulateEventArgs(Dictionary<Guid, PlayerMetadata> newData)
		{
			updatedEventArgs.Clear();
			var keysToAdd = new HashSet<Guid>(newData.Keys);
			foreach (var ownerID in OwnerMetadataCache.ListOfOwners)
			{
				if (!keysToAdd.Contains(ownerID))
				{
					updatedEventArgs.MarkRemoved(ownerID);
				}
				else
				{
					var newEntry = newData[ownerID];
					OwnerMetadataCache.TryGetMetadata(ownerID, out var oldEntry);
					// Entries are compared by reference, so an owner whose new PlayerMetadata is a
					// different instance counts as updated even if its contents are identical.
					if (!ReferenceEquals(newEntry, oldEntry))
					{
						updatedEventArgs.MarkUpdated(ownerID);
					}
				}
			}

			// Example: old {A,B} and new {B,C}. The loop marks A removed and checks B. Removing
			// the old keys leaves {C}, which is marked added.
			keysToAdd.ExceptWith(OwnerMetadataCache.ListOfOwners);
			foreach (var newID in keysToAdd)
			{
				updatedEventArgs.MarkAdded(newID);
			}
		}

		public bool TryGetOwnerMetadata(IOwnedMapNode mapObject, out PlayerMetadata mapMetaData)
		{
			return TryGetOwnerMetadata(mapObject.Owner, out mapMetaData);
		}

		public bool TryGetOwnerMetadata(Guid playerID, out PlayerMetadata mapMetaData)
		{
			return OwnerMetadataCache.TryGetMetadata(playerID, out mapMetaData);
		}
	}
}
