/*
 * Sets the owner and allegiance of resource nodes from the marches waiting at them. It listens to
 * the resource and march layers of a layered map. March changes re-evaluate or clear only the
 * affected marches, while any resource change re-checks every cached march and clears marches that
 * have left the cache. A dictionary records which node each march currently holds. When one march
 * stops holding a node, ownership passes to another tracked march at the same node or is reset to
 * empty. Dispose removes both subscriptions.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using GameShared;
using GameShared.Map;

namespace GameClient.Map
{
	public class MarchBasedResourceOwnerHelper: IDisposable
	{
		IUpdateNotifierMapLayer resourceLayer;
		IUpdateNotifierMapLayer marchLayer;

		// (march's instance id) -> (node's instance id)
		IDictionary<long, long> knownMarchesOwningResourceNodes;

		public MarchBasedResourceOwnerHelper (ILayeredMap layeredMap)
		{
			knownMarchesOwningResourceNodes = new Dictionary<long, long> ();
			// GetLayer throws if the type is absent, and the cast throws InvalidCastException if
			// that layer does not implement IUpdateNotifierMapLayer.
			resourceLayer = (IUpdateNotifierMapLayer)layeredMap.GetLayer (MapLayerType.ResourceNodes);
			resourceLayer.Updated += OnResourcesUpdated;

			marchLayer = (IUpdateNotifierMapLayer)layeredMap.GetLayer (MapLayerType.DynamicMarches);
			marchLayer.Updated += OnMarchesUpdated;
		}

		void OnResourcesUpdated (object sender, MapObjectsUpdatedEventArgs updateArgs)
		{
			// A resource update can load nodes that waiting marches already target, so every
			// cached march is checked again.
			UpdateFromAllMarches ();
		}

		void OnMarchesUpdated (object sender, MapObjectsUpdatedEventArgs updateArgs)
		{
			foreach (IMapObject added in updateArgs.Added) {
				UpdateOwnerIfApplicable (added);
			}
			foreach (IMapObject updated in updateArgs.Updated) {
				UpdateOwnerIfApplicable (updated);
			}
			foreach (IMapObject removed in updateArgs.Removed) {
				ClearNodeOwnerForMarch (removed.InstanceID);
			}
		}

		void UpdateFromAllMarches ()
		{
			MarchMapObjectCache marchCache =  Turbine.ServiceProviderExtensions.GetRequiredService<MarchMapObjectCache> (Turbine.ServiceProvider.Current);
			foreach (IMapObject march in marchCache.CachedMapObjects) {
				UpdateOwnerIfApplicable (march);
			}

			// Collects keys for marches no longer in the march cache. ToList copies them first
			// because ClearNodeOwnerForMarch removes entries from the dictionary being enumerated.
			List<long> removedMarches = knownMarchesOwningResourceNodes.Keys.Except (marchCache.CachedMapObjects.Select (obj => obj.InstanceID)).ToList ();
			foreach (long marchInstanceID in removedMarches) {
				ClearNodeOwnerForMarch (marchInstanceID);
			}
		}

		void UpdateOwnerIfApplicable (IMapObject march)
		{
			MarchMapObject marchObj;
			// A march keeps a node only while it is in the march cache, is waiting, and has a
			// destination node loaded in the search cache; failing any check clears whatever it
			// held.
			if (!TryGetMarchData (march, out marchObj)) {
				ClearNodeOwnerForMarch (march.InstanceID);
				return;
			}

			MarchResponseObject marchResponse = marchObj.MarchData;
			if (!marchResponse.IsWaiting) {
				ClearNodeOwnerForMarch (marchObj.InstanceID);
				return;
			}

			ResourceNode targetResource = GetResourceNodeForMarch (marchResponse);
			if (targetResource == null) {
				ClearNodeOwnerForMarch(marchObj.InstanceID);
				return;
			}

			// NOTE that we track per-march ownership and look up the node ownership at the time in case there are multiple marches
			// owning a node at the same time.  We don't want these to fight for ownership.
			knownMarchesOwningResourceNodes [marchObj.InstanceID] = targetResource.InstanceID;

			// Owner comes from the march response's ownerId, and allegiance comes from the march
			// object itself.
			targetResource.Owner = marchResponse.ownerId;
			targetResource.AllegianceId = GetAllegianceLeader (marchObj);
		}

		void ClearNodeOwnerForMarch (long marchID)
		{
			long targetResourceInstanceID;
			if (!knownMarchesOwningResourceNodes.TryGetValue (marchID, out targetResourceInstanceID)) {
				return;
			}

			// Removed before the search below so the leaving march cannot be picked as its own
			// successor.
			knownMarchesOwningResourceNodes.Remove (marchID);

			MapSearchCache searchCache = Turbine.ServiceProviderExtensions.GetRequiredService<MapSearchCache>(Turbine.ServiceProvider.Current);

			// If the resource node is not loaded, there's nothing to do.  Ownership would be set up by a march that owned it when it's loaded.
			ResourceNode targetResource;
			if (!searchCache.TryGetResourceNode (targetResourceInstanceID, out targetResource)) {
				return;
			}

			// If another tracked march is waiting at the same node, ownership passes to it.
			MarchMapObjectCache marchCache = Turbine.ServiceProviderExtensions.GetRequiredService<MarchMapObjectCache> (Turbine.ServiceProvider.Current);
			// The first matching entry in dictionary order whose march is still cached takes over.
			// Example: marches A and B both wait at node N; when A clears, its entry is removed,
			// B's entry matches N, and N's owner becomes B's ownerId.
			foreach (KeyValuePair<long, long> entry in knownMarchesOwningResourceNodes) {
				MarchMapObject otherMarch;
				if (entry.Value == targetResourceInstanceID && marchCache.TryGetMarch (entry.Key, out otherMarch)) {
					targetResource.Owner = otherMarch.MarchData.ownerId;
					targetResource.AllegianceId = GetAllegianceLeader (otherMarch);
					return;
				}
			}

			// Otherwise both owner and allegiance are reset to Guid.Empty.
			targetResource.Owner = Guid.Empty;
			targetResource.AllegianceId = Guid.Empty;
		}

		ResourceNode GetResourceNodeForMarch (MarchResponseObject marchData)
		{
			// A march without a destination node has no resource to own.
			if (marchData.destinationNodeId == null) {
				return null;
			}

			MapSearchCache searchCache = Turbine.ServiceProviderExtensions.GetRequiredService<MapSearchCache>(Turbine.ServiceProvider.Current);

			ResourceNode resourceNode;
			if (!searchCache.TryGetResourceNode (marchData.destinationNodeId.Value, out resourceNode)) {
				return null;
			}

			return resourceNode;
		}

		Guid GetAllegianceLeader (IOwnedMapNode march)
		{
			return march.AllegianceId;
		}
		bool TryGetMarchData (IMapObject march, out MarchMapObject result)
		{
			MarchMapObjectCache marchCache = Turbine.ServiceProviderExtensions.GetRequiredService<MarchMapObjectCache> (Turbine.ServiceProvider.Current);
			return marchCache.TryGetMarch (march.InstanceID, out result);
		}
		#region IDisposable implementation
		public void Dispose ()
		{
			// Each layer is nulled after unsubscribing, so a second Dispose does nothing.
			if (resourceLayer != null) {
				resourceLayer.Updated -= OnResourcesUpdated;
				resourceLayer = null;
			}

			if (marchLayer != null) {
				marchLayer.Updated -= OnMarchesUpdated;
				marchLayer = null;
			}
		}
		#endregion

	}
}
