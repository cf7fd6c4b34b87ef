/*
 * Map node with an owner, whose allegiance is looked up from the map-object metadata cache on
 * every read.
 */
using Turbine;
using System;
using GameShared.Player;

namespace GameShared.Map
{
	public abstract class OwnedMapNode : MapNode, IOwnedMapNode
	{
		protected Guid owner;

		public Guid Owner { get => owner; set 
			{ 
				SetProperty(ref owner, value); 
				// AllegianceId is derived from Owner, so its change is announced as well. Changes
				// in the cache alone raise no notification here.
				RaisePropertyChanged(nameof(AllegianceId));
			} 
		}

		public Guid AllegianceId
		{
			get
			{
				var metadataCache = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();
				if (!metadataCache.TryGetOwnerMetadata(this, out PlayerMetadata ownerMetadata))
				{
					return Guid.Empty;
				}

				return ownerMetadata.Allegiance.LeaderID ?? Guid.Empty;
			}
		}
	}
}
