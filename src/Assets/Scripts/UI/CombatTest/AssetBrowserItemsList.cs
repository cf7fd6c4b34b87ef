/*
 * Builds and refreshes a scrolling list of asset buttons from a list of AssetBrowserEntry items.
 * Assigning ScrollEntries drives the whole refresh. CreateEntries instantiates rows from
 * ScrollEntryPrefab until there is one row per entry, ConfigureEntries binds each row to its
 * entry, wires its click to the tool manager and starts loading a preview model, and
 * DisableEntries hides any leftover rows. Rows are matched to entries by child index and reused
 * across assignments, so the row count only grows. m_previews remembers which preview belongs to
 * each row so that a later refresh can replace it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Turbine;
using Turbine.Unity.Bindings;
using Turbine.Threading.Deferrable;
using GameClient;

namespace Assets.Scripts.UI.CombatTest
{
    class AssetBrowserItemsList : MonoBehaviour
    {
        public GameObject ScrollEntryPrefab;

        IList<AssetBrowserEntry> m_entries = new List<AssetBrowserEntry>();
        /// <summary>
        /// Maps each row GameObject to the preview instance currently parented under it. An entry
        /// is replaced when the row is reconfigured or when a preview fetch completes.
        /// </summary>
        Dictionary<GameObject, GameObject> m_previews = new Dictionary<GameObject, GameObject>();
        /// <summary>
        /// Number of rows instantiated so far. It is never decremented, so rows beyond a shorter
        /// list stay alive and are hidden instead of destroyed.
        /// </summary>
        int createdEntries;
        [SerializeField]
        private ToolManager m_toolManager;

        public IList<AssetBrowserEntry> ScrollEntries
        {
            get
            {
                return m_entries;
            }

            set
            {
                // A null assignment is ignored, so the current entries and rows stay as they are.
                if (value == null)
                    return;

                m_entries = value;
                // Rows must exist before ConfigureEntries reads them by child index, so this order
                // cannot change.
                CreateEntries();
                int entryCount = ConfigureEntries();
                DisableEntries(entryCount);
            }
        }

        void CreateEntries()
        {
            // Example: with 3 rows already made and 5 entries, two more rows are instantiated and
            // named with the suffixes 3 and 4.
            while (createdEntries < ScrollEntries.Count)
            {
                GameObject entry = UnityEngine.Object.Instantiate(ScrollEntryPrefab) as GameObject;
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position under the new parent.
                entry.transform.SetParent(transform, false);
                entry.name = string.Format("{0} {1}", ScrollEntryPrefab.name, createdEntries);
                createdEntries++;
            }
        }

        /// <summary>
        /// Largest preview footprint allowed on either horizontal axis, measured as bounds size
        /// times local scale. Larger models are shrunk to fit.
        /// </summary>
        float boxRestrictionSize = 120;

        /// <summary>
        /// Returns the number of rows configured, which equals the entry count. It assumes the
        /// first ScrollEntries.Count children of this transform are rows made by CreateEntries.
        /// </summary>
        int ConfigureEntries()
        {
            int entryCount = 0;
            for (; entryCount < ScrollEntries.Count; ++entryCount)
            {
                GameObject child = transform.GetChild(entryCount).gameObject;
                Turbine.Unity.Bindings.Bindings childBindings = child.GetComponent<Turbine.Unity.Bindings.Bindings>();
                childBindings.DataContext = ScrollEntries[entryCount];

                Button button = child.GetComponent<Button>();
                string s = ScrollEntries[entryCount].Name;
                // Listeners from earlier lists are cleared before the current one is added.
                // s is a per-iteration copy, so each handler keeps its own name.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(delegate
                {
                    m_toolManager.AssetSelected(s);
                });

                GameObject oldPreview;
                // Any existing preview is destroyed straight away, so the old model is not shown
                // while the new fetch is pending.
                if (m_previews.TryGetValue(child, out oldPreview))
                {
                    if (oldPreview != null)
                        Destroy(oldPreview);
                    m_previews.Remove(child);
                }

                var deferredAsset = AssetBundleUtils.FetchAssetDeferred<GameObject>(ScrollEntries[entryCount].PrefabName)
                    .Then((GameObject fetched) =>
                    {
                        GameObject instance = GameObject.Instantiate(fetched, Vector3.zero, Quaternion.identity) as GameObject;
                        // The row's third child is the preview anchor, so the row prefab needs at
                        // least three children.
                        instance.transform.parent = child.transform.GetChild(2);
                        instance.transform.localPosition = CenterAndScaleObject(instance);
                        GameObject previous;
                        // If two fetches for the same row complete, the later one destroys the
                        // earlier preview and takes its place in the map.
                        if (m_previews.TryGetValue(child, out previous) && previous != null)
                            Destroy(previous);
                        m_previews[child] = instance;
                    });

                child.SetActive(true);
            }
            return entryCount;
        }

        /// <summary>
        /// Only done when instantiating item. Return proper transform position of instance object, scale as needed.
        /// </summary>
        Vector3 CenterAndScaleObject(GameObject instance)
        {
            // Returns an offset in which the bounds' z extent is stored in the y component, so a
            // model lying on the ground plane lines up with the row's 2D layout.
            Vector3 positionOffset = Vector3.zero;
            Bounds bounds = new Bounds();
            // When the root has a renderer, only that renderer's world bounds are used, and the
            // offset is minus the half-extents on x and z.
            if (instance.GetComponent<Renderer>())
            {
                bounds = instance.GetComponent<Renderer>().bounds;
                positionOffset = new Vector3(-bounds.extents.x, -bounds.extents.z);
            }
            else
            {
                // Otherwise the bounds start at the root position and grow to cover every child
                // renderer. The offset is then also multiplied by the root's local scale.
                bounds.center = instance.transform.position;
                Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
                foreach (Renderer child in renderers)
                {
                    bounds.Encapsulate(child.bounds);
                }
                positionOffset = new Vector3(-bounds.extents.x * instance.transform.localScale.x, -bounds.extents.z * instance.transform.localScale.z);
            }

            // Example: a bounds width of 240 at scale 1 against the 120 limit gives a ratio of 2.
            // The x offset is halved and the scale is divided by 2.
            if (bounds.size.x * instance.transform.localScale.x > boxRestrictionSize || bounds.size.z * instance.transform.localScale.z > boxRestrictionSize)
            {
                if (bounds.size.x * instance.transform.localScale.x > boxRestrictionSize)
                {
                    positionOffset.x /= (bounds.size.x * instance.transform.localScale.x) / boxRestrictionSize;
                }
                if (bounds.size.z * instance.transform.localScale.z > boxRestrictionSize)
                {
                    positionOffset.y /= (bounds.size.z * instance.transform.localScale.z) / boxRestrictionSize;
                }
                // Dividing by the larger of the two ratios shrinks uniformly, which keeps
                // proportions and brings both axes to at most 120.
                instance.transform.localScale /= (Mathf.Max(bounds.size.x * instance.transform.localScale.x, bounds.size.z * instance.transform.localScale.z) / boxRestrictionSize);

                // With exactly one child, that child is moved to the root's origin and no offset
                // is applied.
                if (instance.transform.childCount == 1)
                {
                    instance.transform.GetChild(0).localPosition = Vector3.zero;
                    positionOffset = Vector3.zero;
                }
            }
            return positionOffset;
        }

        void DisableEntries(int entryCount)
        {
            // Hides every child from entryCount up to the last child. The hidden rows stay alive
            // so a later, longer list can reuse them.
            for (int index = transform.childCount; entryCount < index; ++entryCount)
            {
                transform.GetChild(entryCount).gameObject.SetActive(false);
            }
        }
    }
}
