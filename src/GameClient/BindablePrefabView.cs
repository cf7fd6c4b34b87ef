using Turbine.Unity;
using UnityEngine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    /// <summary>
    /// View class used to display a prefab at some location via a binding to the prefab location
    /// </summary>
    public class BindablePrefabView : NotificationMonoBehaviour
    {
        [SerializeField]
        private Transform prefabParent;
        private GameObject loadedPrefab;
        private string currentPrefabName;

        public string CurrentPrefabName
        {
            get
            {
                return currentPrefabName;
            }
            set
            {
                // Reloads only when the name actually changes.
                if (SetProperty(ref currentPrefabName, value))
                    RefreshPrefab();
            }
        }


        // Update our visible prefab asset
        private void RefreshPrefab()
        {
            // Null or empty removes the current prefab.
            if (string.IsNullOrEmpty(CurrentPrefabName))
            {
                ClearPrefab();
                return;
            }

            // Loading is deferred; if the name changes twice quickly, each load instantiates when
            // it finishes and clears the one before it, so the last load to complete is shown.
            AssetBundleUtils.FetchAssetDeferred<GameObject>(CurrentPrefabName).Then((assetReference) => 
            {
                GeneratePrefab(assetReference);
            });
        }

        //Clear the displayed prefab asset
        private void ClearPrefab()
        {
            if (loadedPrefab != null)
            {
                // The reference is not nulled, but Unity's null check reads destroyed objects as
                // null.
                Destroy(loadedPrefab);
            }
        }

        //Generate and update the displayed prefab asset
        private void GeneratePrefab(GameObject assetReference)
        {
            ClearPrefab();

            if (prefabParent == null)
            {
                // Falls back to this object when no parent is set in the inspector.
                prefabParent = transform;
            }

            loadedPrefab = Instantiate(assetReference, prefabParent);
        }
    }
}
