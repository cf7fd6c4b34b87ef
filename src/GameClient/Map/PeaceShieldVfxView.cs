/*
 * Drives the active flag of a peace-shield effect attached to a player keep on the map. Attach
 * resolves the keep's owner through the map search cache, subscribes to metadata and march cache
 * updates, then computes the flag; Detach clears the owner and unsubscribes. For the local player
 * the flag follows the boost model, and PopulateOwner hooks boost updates only in that case. For
 * other owners the flag follows the owner's cached metadata, forced off while any cached march of
 * theirs has a type that inhibits the shield. Cache events for the owner rerun PopulateOwner and
 * then UpdateStatus.
 */
using System;
using Turbine;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;
using GameShared;
using GameShared.Map;
using GameShared.Player;

namespace GameClient.Map
{
	public class PeaceShieldVfxView : IndicatorView<VfxAttachmentPoint>
	{
		/// <summary>
		/// Owner of the keep. It is null when no map object is attached or the keep lookup failed,
		/// and the shield is then shown inactive.
		/// </summary>
		Guid? owner;
		bool isActive;

		public PeaceShieldVfxView()
		{
			
		}

		public bool IsActive
		{
			get
			{
				return isActive;
			}
			set
			{
				this.SetProperty(ref isActive, value);
			}
		}

		public override void Attach(IMapObject mapObject, GameObject visualObject)
		{
			base.Attach(mapObject, visualObject);
			// The owner must be resolved before UpdateStatus, which reads it.
			PopulateOwner();
			SubscribeToMetadataCache(subscribe: true);
			UpdateStatus();
		}

		public override void Detach()
		{
			// Exceptions from teardown are swallowed so that base.Detach still runs.
			try
			{
				ClearOwner();
				SubscribeToMetadataCache(subscribe: false);
			}
			catch (Exception)
			{
				// no-op
			}

			base.Detach();
		}

		void UpdateStatus()
		{
			if (!owner.HasValue)
			{
				IsActive = false;
				return;
			}

			// The local player's shield comes from their own boosts rather than from map metadata.
			if (owner.Value == PlayerModel.Current.MyPlayer.PlayerId)
			{
				IsActive = BoostModel.Current.HasAnyOfType(ReservedDataID.BoostPeaceShield);
			}
			else
			{
				MarchMapObjectCache marchCache = ServiceProvider.Current.GetRequiredService<MarchMapObjectCache>();
				// Example: an owner with a cached march whose type sets InhibitPeaceShield is
				// shown without a shield, even if their metadata still reports one.
				foreach (MarchMapObject marchObj in marchCache.CachedMapObjects)
				{
					if (IsCurrentlyUndergoingHostileMarch(marchObj))
					{
						IsActive = false;
						return;
					}
				}

				PlayerMetadata data;
				if (!ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>().TryGetOwnerMetadata(owner.Value, out data))
				{
					IsActive = false;
					return;
				}

				IsActive = data.Player.PeaceShield;
			}
		}

		bool IsCurrentlyUndergoingHostileMarch(MarchMapObject mapObject)
		{
			// Only marches of this keep's owner count. Callers must make sure owner has a value.
			if (mapObject.Owner != owner.Value)
			{
				return false;
			}

			return StaticDataProvider.Get<MarchTypeTable>().GetDataForMarchType(mapObject.MarchData.marchDef).InhibitPeaceShield;
		}

		void SubscribeToMetadataCache(bool subscribe)
		{
			MapObjectMetadataCache metadataCache = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();
			// Handlers are removed before being added, so repeated calls never attach a second
			// copy. A false argument only removes them.
			metadataCache.Updated -= ObjectMetadataCache_Updated;

			MarchMapObjectCache marchCache = ServiceProvider.Current.GetRequiredService<MarchMapObjectCache>();
			marchCache.Updated -= MarchCache_Updated;

			if (subscribe)
			{
				metadataCache.Updated += ObjectMetadataCache_Updated;
				marchCache.Updated += MarchCache_Updated;
			}
		}

		void MarchCache_Updated(object sender, MapObjectsUpdatedEventArgs e)
		{
			if (!owner.HasValue)
			{
				return;
			}

			// Only newly added marches are checked, and a single match from this owner is enough
			// to re-evaluate.
			foreach (IMapObject mapObject in e.Added)
			{
				MarchMapObject mapMarchObj = mapObject as MarchMapObject;
				Guid marchOwner = mapMarchObj.Owner;
				if (marchOwner == owner.Value)
				{
					HandleMapObjectChanged();
					return;
				}
			}
		}

		void ObjectMetadataCache_Updated(object sender, MapMetadataUpdatedEventArgs e)
		{
			if (!owner.HasValue)
			{
				// With no owner there is nothing to track, so the view stops listening to both
				// caches.
				SubscribeToMetadataCache(subscribe: false);
				return;
			}

			if (e.Updated.Contains(owner.Value))
			{
				HandleMapObjectChanged();
			}
		}

		void ClearOwner()
		{
			owner = null;
		}

		void PopulateOwner()
		{
			ClearOwner();

			if (null == MapObject)
			{
				return;
			}

			PlayerKeepNode mapNode;
			if (!ServiceProvider.Current.GetRequiredService<MapSearchCache>().TryGetPlayerKeep(MapObject.InstanceID, out mapNode))
			{
				Log.Error("Found MapObject for node but no player cache was found. Node ID {0}.", MapObject.InstanceID);
				return;
			}

			owner = mapNode.Owner;

			// Removing first keeps at most one boost subscription. It is added back only when the
			// keep belongs to the local player.
			BoostModel.Current.Updated -= UpdateStatus;
			if (owner.HasValue && (owner.Value == PlayerModel.Current.MyPlayer.PlayerId))
			{
				BoostModel.Current.Updated += UpdateStatus;
			}
		}

		protected override void HandleMapObjectChanged ()
		{
			PopulateOwner();
			UpdateStatus();
		}
	}
}
