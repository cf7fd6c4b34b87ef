/*
 * Plays a prefab effect at map objects that change on the AoIVisuals layer. The prefab is fetched
 * from asset bundles by vfxAssetName. On each update, a subclass picks which changed objects
 * count, and an effect is spawned over each one's extents.
 */
using UnityEngine;
using Turbine.Threading.Deferrable;
using GameShared.Map;
using GameShared;
using Turbine;
using System.Collections.Generic;

namespace GameClient.Map
{
	/// <summary>
	/// VFX Spawner that listens for changed PlayerKeeps, and spawns VFX at their locations.
	/// </summary>
	public abstract class PlayerKeepVFXSpawner : MapLayerUpdateVFXSpawner
	{
		[SerializeField, Tooltip("The prefab name to instantiate as VFX.")]
		private string vfxAssetName = string.Empty;

		protected override MapLayerType LayerType
		{
			get { return MapLayerType.AoIVisuals; }
		}

		protected override IPromise<GameObject> LoadPrefab()
		{
			return AssetBundleUtils.FetchAssetDeferred<GameObject>(vfxAssetName);
		}

		protected override void OnMapObjectsUpdated(object sender, MapObjectsUpdatedEventArgs changedObjects)
		{
			MapPresenter mapPresenter = MapPresenter.Current;
			// Nothing spawns when there is no current presenter or while the layer is being
			// re-rendered for an area-of-interest update.
			if (null == mapPresenter || mapPresenter.IsRenderingForAOIUpdate(LayerType))
			{
				return;
			}

			IEnumerable<IMapObject> relevantObjects = GetRelevantObjects(changedObjects);

			// for all relevant objects, spawn VFX
			foreach (IMapObject obj in relevantObjects)
			{
				SpawnObjectDeferred(obj.Extents);
			}
		}

		protected abstract IEnumerable<IMapObject> GetRelevantObjects(MapObjectsUpdatedEventArgs changedObjects);
	}
}
