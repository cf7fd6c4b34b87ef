/*
 * Base component that loads a building's preview prefab and instantiates it as a child of this
 * transform. Subclasses supply the building data, the level and a readiness check, and they call
 * FetchAndDisplayPrefab when their data changes. The async callback reads the data again and
 * discards the result if the DID no longer matches the one requested. Only one instance is kept:
 * the previous one is destroyed before a new one is created.
 */
using System;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;

namespace GameClient
{ 
    public abstract class DisplayBuildingPrefabForUI : NotificationMonoBehaviour
    {
        private GameObject loadedPrefab;
        protected GameObject myGameObject;

        protected abstract GameShared.Building GetBuildingStaticData();
        protected abstract int GetBuildingLevel();
        protected abstract bool CanLoadPrefab();

        protected void FetchAndDisplayPrefab()
        {
            if(!CanLoadPrefab())
            {
                return;
            }
            var staticData = GetBuildingStaticData();
            var level = GetBuildingLevel();
            // The DID is captured now so the callback can tell whether a newer request has
            // replaced this one.
            var currentId = staticData.DID;
            var promise = BuildingUtils.FetchBuildingPreviewIconPrefab(staticData, level);
            promise.Then((prefab) => {
                if (currentId != GetBuildingStaticData().DID) // Data changed since request was started.
                {
                    return;
                }
                DisplayPrefab(prefab);   
            });
        }

        protected void DisplayPrefab(GameObject prefab)
        {
            if(prefab == null)
            {
                return;
            }

            // If the same prefab is already shown, nothing happens, so the existing instance is
            // not destroyed and recreated.
            if(prefab == loadedPrefab)
            {
                return;
            }

            if(myGameObject != null)
            {
              Destroy(myGameObject);
            }

            myGameObject = InstantiatePrefab(prefab, transform);
            loadedPrefab = prefab;
        }

        protected GameObject InstantiatePrefab(GameObject prefab, Transform target)
        {
            var myObj = UnityEngine.Object.Instantiate<GameObject>(prefab, target, false);
            // The instance keeps its parent-relative placement (worldPositionStays is false) and
            // gets a zero local rotation.
            myObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
            return myObj;
        }
    }
}
