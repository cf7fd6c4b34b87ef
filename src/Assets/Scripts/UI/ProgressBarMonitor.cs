/*
 * Pools the progress bars for building platforms. Awake publishes the instance and creates one
 * inactive bar per ProgressBarType. RequestProgressBar reuses an undeployed child of the requested
 * type or makes a new one, then places it at the platform and initializes it. ReclaimProgressBar,
 * called from ProgressBar.Reclaim, hides the bar and parks it at the monitor while keeping it as a
 * child for reuse. The child scan reads a ProgressBar component from every child.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using GameShared;
using GameClient;
using Assets.Scripts.Services.City;

using Turbine.Logging;
using Turbine.Unity;
using Turbine;

namespace Assets.Scripts.UI
{
    public class ProgressBarMonitor : MonoBehaviour
    {
        #region Public Types
        public enum ProgressBarType
        {
            upgrade,
            training,
            crafting,
            healing,
            researching
        }
        #endregion

        #region Public Data Members
        /// <summary>
        /// Set in Awake; ProgressBar.Reclaim reaches the pool through it.
        /// </summary>
        public static ProgressBarMonitor Instance;
        #endregion

        #region Private Datamembers
        [SerializeField]
        private GameObject progressBarPrefab;
        [SerializeField]
        private GameObject trainingBarPrefab;
        [SerializeField]
        private GameObject craftingBarPrefab;
        [SerializeField]
        private GameObject healingBarPrefab;
        [SerializeField]
        private GameObject researchingBarPrefab;
        #endregion

        #region Public Functions
        void Awake()
        {
            Instance = this;
            for (int i = 0; i < Enum.GetValues(typeof(ProgressBarType)).Length; i++)
            {
                // Casting the index works because the enum uses the default values 0 to 4 in
                // declaration order.
                CreateProgressBar((ProgressBarType)i);
            }
        }

        public void RequestProgressBar(ProgressBarType type, PlatformBase platform)
        {
            GameObject bar = null;
            if (transform.childCount > 0)
            {

                for (int i = 0; i < transform.childCount; i++)
                {
                    var progBar = transform.GetChild(i).GetComponent<ProgressBar>();
                    // Only a bar with no platform counts as free, and the first match in child
                    // order is taken.
                    if (type == progBar.progressType && !progBar.IsDeployed())
                    {
                        bar = transform.GetChild(i).gameObject;
                        break;
                    }
                }
            }
            if (null == bar)
            {
                bar = CreateProgressBar(type);
            }

            bar.transform.localRotation = Quaternion.Euler(Vector3.zero);

            // A null platform falls back to the building currently selected in
            // BuildingSelectionService.
            if (null == platform)
            {
                var platformForBar = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedPlatform;
                bar.transform.position = platformForBar.progressBarHoldingLocation.transform.position;
                bar.GetComponent<ProgressBar>().Initialize(platformForBar);
            }
            else
            {
                bar.transform.position = platform.progressBarHoldingLocation.transform.position;
                bar.GetComponent<ProgressBar>().Initialize(platform);
            }
            // Activation comes last, after the position is set and Initialize has run.
            bar.SetActive(true);
        }

        public GameObject CreateProgressBar(ProgressBarType type)
        {
            GameObject prefab = null;
            switch (type)
            {
                case ProgressBarType.upgrade: prefab = progressBarPrefab; break;
                case ProgressBarType.training: prefab = trainingBarPrefab; break;
                case ProgressBarType.crafting: prefab = craftingBarPrefab; break;
                case ProgressBarType.healing: prefab = healingBarPrefab; break;
                case ProgressBarType.researching: prefab = researchingBarPrefab; break;
            }
            
            GameObject newBar = Instantiate(prefab);
            // Each new bar starts inactive, so it stays hidden until RequestProgressBar places and
            // activates it.
            newBar.SetActive(false);
            // True keeps the prefab's world position when parenting, unlike the UI lists, which
            // pass false.
            newBar.transform.SetParent(transform, true);

            return newBar;
        }

        public void ReclaimProgressBar(GameObject progressBar)
        {
            progressBar.SetActive(false);
            // Moving the bar back to the monitor keeps a hidden bar at a fixed spot until its next
            // request.
            progressBar.transform.position = transform.position;
        }
        #endregion
    }
}
