/*
 * Builds a preview list of map assets of one kind, chosen in the inspector. Awake lowercases
 * m_typeToRender and picks the matching data IDs from the static tables. LoadDisplayableObjects
 * then requests each asset's prefab by name. Each fetch callback instantiates a row from
 * m_ListItemPrefab, labels it with the prefab's name and places a copy of the loaded model under
 * the row's second child. CenterAndScaleObject then offsets that model and shrinks it to fit the
 * row.
 */
using GameClient;
using GameShared.Map;
using System.Collections.Generic;
using Turbine.Threading.Deferrable;
using UnityEngine;
using UnityEngine.UI;
using GameShared;

public class AssetPreviewItemsList : MonoBehaviour 
{
	[SerializeField]
	private GameObject m_ListItemPrefab;
	[SerializeField]
	private string m_typeToRender;
	
	private IList<DataID> m_relevantIDs;
	
	/// <summary>
	/// Largest allowed x or z size of a preview model, measured on its world-space renderer bounds
	/// after the 1000x scale is applied.
	/// </summary>
	private int m_boxRestrictionSize = 325;
	
	private void Awake()
    {
		if(m_typeToRender == null)
        {
			Debug.LogError("There is nothing set for typeToRender.");
			return;
		}

		// Because of this, the match below ignores case, so "Deco" and "DECO" both pick the
		// decoration case.
		m_typeToRender = m_typeToRender.ToLower();

		switch(m_typeToRender)
        {
			case "terrain":
				m_relevantIDs = new List<DataID>(StaticDataProvider.Get<TerrainTileMetadataTable>().GetIDs());
				break;

			case "deco":
				m_relevantIDs = StaticDataProvider.Get<MapObjectMetadataTable>().GetDataOfType(MapEditorPrefabFilter.Decoration);
				break;

			case "poi":
				m_relevantIDs = StaticDataProvider.Get<MapObjectMetadataTable>().GetDataOfType(MapEditorPrefabFilter.POI);
				break;

			// Any other value leaves m_relevantIDs null, so the check below skips loading
			// entirely.
			default:
				Debug.LogError("Please check your spelling as it does not match any possible cases.");
				break;
		}

		if (m_relevantIDs != null)
		{
            //Load the desired assets
            LoadDisplayableObjects();
		}
	}

    /// <summary>
    /// Loads and displays the desired assets in a scene in the list box
    /// </summary>
    private void LoadDisplayableObjects()
    {
        var mapObjectMetadataTable = StaticDataProvider.Get<MapObjectMetadataTable>();

        int i = 0;
        for (; i < m_relevantIDs.Count; i++)
        {
            string assetName = null;

            // Map object IDs are resolved through their metadata to a prefab name, while terrain
            // tile IDs are used as the asset name directly.
            if (m_typeToRender == "deco" || m_typeToRender == "poi")
                assetName = mapObjectMetadataTable.GetByID(m_relevantIDs[i]).PrefabName.Name;
            else
                assetName = m_relevantIDs[i].Name;

            AssetBundleUtils.FetchAssetDeferred<GameObject>(assetName).Then(loadedPrefab =>
            {

                GameObject instance = Instantiate(m_ListItemPrefab);
                // Assigning parent keeps the world position, so the local z is zeroed two lines
                // down to put the row in the list's plane.
                instance.transform.parent = this.transform;
                instance.GetComponentInChildren<Text>().text = loadedPrefab.name;
                instance.transform.localPosition = new Vector3(instance.transform.localPosition.x, instance.transform.localPosition.y, 0);

                GameObject go = Instantiate(loadedPrefab, Vector3.zero, Quaternion.identity);
                // Child index 1 of the row prefab is the model slot, so the prefab needs at least
                // two children.
                go.transform.parent = instance.transform.GetChild(1);
                // The model is enlarged before it is measured, so CenterAndScaleObject sees bounds
                // at this size and shrinks from there.
                go.transform.localScale = new Vector3(1000, 1000, 1000);

                Vector3 deltaVector = CenterAndScaleObject(go);
                go.transform.localPosition = deltaVector;

                instance.transform.localScale = new Vector3(1, 1, 1);
            });
        }

        // Here i equals m_relevantIDs.Count, so this counts fetches requested, not models that
        // have finished instantiating.
        Debug.LogFormat("{0} {1} objects loaded", i, m_typeToRender);
    }

	/// <summary>
	/// Returns minus the half-extent of the model's bounds in x and z, to be used as its local
	/// position. When either size exceeds m_boxRestrictionSize, it also divides that offset and the
	/// model's scale. Example: bounds of 650 by 200 give a ratio of 2, so the x offset halves and
	/// localScale drops from 1000 to 500, while z is left as is.
	/// </summary>
	private Vector3 CenterAndScaleObject(GameObject instance)
	{
		Vector3 deltaVector = Vector3.zero;

		Bounds preloadedBounds = new Bounds();

		if (instance.GetComponent<Renderer> ())
        {
			preloadedBounds = instance.GetComponent<Renderer> ().bounds;
			deltaVector = new Vector3 (-preloadedBounds.extents.x, 0, -preloadedBounds.extents.z);
		}
        else
        {
			// With no renderer on the root, the box starts as a zero-size point at the root's
			// position and grows to hold every child renderer. With no renderers at all, the size
			// stays zero and nothing is offset or scaled.
			preloadedBounds.center = instance.transform.position;

			foreach (var renderer in instance.GetComponentsInChildren<Renderer> ())
				preloadedBounds.Encapsulate (renderer.bounds);

			deltaVector = new Vector3 (-preloadedBounds.extents.x, 0, -preloadedBounds.extents.z);
		}

        //Restricting the size of the object
        if (preloadedBounds.size.x > m_boxRestrictionSize || preloadedBounds.size.z > m_boxRestrictionSize)
        {
            if (preloadedBounds.size.x > m_boxRestrictionSize)
            {
                deltaVector.x /= (preloadedBounds.size.x / m_boxRestrictionSize);
            }

            if (preloadedBounds.size.z > m_boxRestrictionSize)
            {
                deltaVector.z /= (preloadedBounds.size.z / m_boxRestrictionSize);
            }

            instance.transform.localScale /= Mathf.Max(preloadedBounds.size.x, preloadedBounds.size.z) / m_boxRestrictionSize;
        }

        //Place models above the ground
        if (instance.transform.childCount == 1)
        {
            // Only a model with exactly one child gets that child moved to local y 0; other
            // hierarchies keep their child heights.
            instance.transform.GetChild(0).localPosition = new Vector3(instance.transform.GetChild(0).localPosition.x, 0,
                instance.transform.GetChild(0).localPosition.z);
        }

		return deltaVector;
	}
}
