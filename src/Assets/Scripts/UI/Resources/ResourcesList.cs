/*
 * Fills this object with a fixed number of entry copies when it wakes, giving a list its rows up
 * front.
 */
using UnityEngine;
using Turbine.Collections;
using GameShared;
using GameClient;

namespace Assets.Scripts.UI.Resources
{
	internal class ResourcesList : MonoBehaviour
	{
		
		public GameObject resourcesListEntryPrefab;
		/// <summary>
		/// Number of rows built in Awake; zero or less builds none.
		/// </summary>
		public int resourcescount = 5;
		
		public void Awake()
		{
			for (int i = 0; i < resourcescount; ++i)
			{
				GameObject resourcesListEntry = (GameObject)GameObject.Instantiate(resourcesListEntryPrefab);
				// Passing false keeps the prefab's local layout values under the new parent
				// instead of its world position.
				resourcesListEntry.transform.SetParent(transform, false);
				// Names run from the prefab name plus 0 upward, so with the default count of five
				// they end in 0 through 4.
				resourcesListEntry.name = string.Format("{0}{1}", resourcesListEntryPrefab.name, i);
			}
		}
	}
}
