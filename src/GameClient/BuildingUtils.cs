/*
 * Looks up which asset bundle holds a building's preview at a given level and loads it as a
 * GameObject promise. Null static data or an empty bundle name returns a promise that has already
 * failed with an exception, and nothing is loaded.
 */
using System;
using GameShared;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{

    public static class BuildingUtils
    {
        public static IPromise<GameObject> FetchBuildingPreviewIconPrefab(Building staticData, int level)
        {
            if(staticData == null){
                return Promise<GameObject>.FromException(new Exception("Error: building static data was null"));
            }

            var assetBundleName = staticData.GetPreviewPrefabForLevel(level);

            // An empty name means the building has no progression entry at this level.
            if(assetBundleName == string.Empty){
                return Promise<GameObject>.FromException(new Exception(string.Format("Error: No progression entry for building {0} at level {1}", staticData.Name, level)));
            }

            return AssetBundleUtils.FetchAssetDeferred<GameObject>(assetBundleName);
        }
    }
}
