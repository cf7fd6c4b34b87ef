/*
 * On Start, instantiates each configured walker prefab under this object and copies its path,
 * repeat flag, wait range and start-waypoint settings into the prefab's Follow_WalkerPath before
 * that component's own Start runs.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClient;

public class Load_Walker_Prefab : MonoBehaviour {

	[System.Serializable]
	private class PrefabPath
	{
		public GameObject prefab;
		public WalkerPath path;
		public bool repeat_path;
		public float wait_min;
		public float wait_max;
		public bool start_waypoint_override;
		public int start_waypoint;
	}

	[SerializeField]
	private List<PrefabPath> prefabPaths;

	// Use this for initialization
	void Start () {

		for (int i = 0; i < prefabPaths.Count; i++)
		{
			// Null entries in the serialized list are skipped.
			if (prefabPaths[i] != null)
			{
				GameObject spawnedWalker = GameObject.Instantiate(prefabPaths[i].prefab) as GameObject;
				if (null != spawnedWalker)
				{
					spawnedWalker.transform.parent = transform;
				}
				
				// A null path leaves the prefab's own startPath in place.
				if (null != prefabPaths[i].path)
				{
					spawnedWalker.GetComponent<Follow_WalkerPath>().startPath = prefabPaths[i].path;
				}
				
				// Every prefab must carry a Follow_WalkerPath component.
				spawnedWalker.GetComponent<Follow_WalkerPath>().repeatPath = prefabPaths[i].repeat_path;
				spawnedWalker.GetComponent<Follow_WalkerPath>().wait_min = prefabPaths[i].wait_min;
				spawnedWalker.GetComponent<Follow_WalkerPath>().wait_max = prefabPaths[i].wait_max;
				spawnedWalker.GetComponent<Follow_WalkerPath>().startWaypointOverride = prefabPaths[i].start_waypoint_override;
				spawnedWalker.GetComponent<Follow_WalkerPath>().startWaypoint = prefabPaths[i].start_waypoint;
			}
		}
	}
}
