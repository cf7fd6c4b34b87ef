/*
 * Defines an editor-authored path of waypoints. Each waypoint has a type, a transform giving its
 * position, another WalkerPath, an animation trigger name, a trigger object and a sprite sorting
 * order. WalkerPath holds the ordered array; when selected in the editor, it draws lines between
 * consecutive waypoints and a marker per waypoint coloured by type.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Turbine;
using GameShared;
using Turbine.Logging;
using System;
using Turbine.Diagnostics;

[System.Serializable]
public class WalkerWayPoint
{
	/// <summary>
	/// Unity stores serialized enums as integers, so reordering values or inserting new ones
	/// changes what existing waypoints load as.
	/// </summary>
	public enum eWayPointType { PassPoint, WaitPoint, SpawnPoint, MergePoint, DespawnPoint, Branch, TriggerPoint };
	[SerializeField]
	private eWayPointType m_WayPointType;
	[SerializeField]
	private WalkerPath m_AlternatePath;
	[SerializeField]
	private Transform m_WayPointTransform;
	[SerializeField]
	private string m_WayPointAnimTrigger;
	[SerializeField]
	private GameObject m_WayPointTriggerObj;
	[SerializeField]
	private int m_SpriteSortingOrder;

	public int SpriteSortingOrder { get { return m_SpriteSortingOrder; } set { m_SpriteSortingOrder = value; } }
	public string WayPointAnimTrigger { get { return m_WayPointAnimTrigger; } set{ m_WayPointAnimTrigger = value; } }
	public GameObject WayPointTriggerObj { get{ return m_WayPointTriggerObj; } set{ m_WayPointTriggerObj = value; } }

	public Transform WayPointTransform { get{ return m_WayPointTransform; } set{ m_WayPointTransform = value; } }
	public WalkerPath AlternatePath { get{ return m_AlternatePath; } set{ m_AlternatePath = value; } }
	public eWayPointType WayPointType { get{ return m_WayPointType; } set{ m_WayPointType = value; } }
}

public class WalkerPath : MonoBehaviour
{
	[SerializeField]
	private WalkerWayPoint[] m_WayPoints;

	public float gizmoSphereSize = 0.5f;

	public WalkerWayPoint[] WayPoints { get{ return m_WayPoints; } set { m_WayPoints = value; } }

	void OnDrawGizmosSelected()
	{
		// Every waypoint needs a WayPointTransform assigned, since each one's position is read
		// here.
		for (int i = 0; i < m_WayPoints.Length; i++) 
		{
			// The last waypoint has no successor, so a path of N points draws N-1 lines.
			if (i != m_WayPoints.Length - 1)
			{
				Gizmos.color = Color.white; 
				Gizmos.DrawLine(m_WayPoints[i].WayPointTransform.transform.position, m_WayPoints[i + 1].WayPointTransform.transform.position);
			}

			// WaitPoint is drawn blue, Branch yellow, MergePoint black, SpawnPoint green,
			// DespawnPoint red and TriggerPoint magenta, each as a solid sphere of
			// gizmoSphereSize.
			if(m_WayPoints[i].WayPointType == WalkerWayPoint.eWayPointType.WaitPoint)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawSphere(m_WayPoints[i].WayPointTransform.transform.position, gizmoSphereSize);
			}
			else if(m_WayPoints[i].WayPointType == WalkerWayPoint.eWayPointType.Branch)
			{
				Gizmos.color = Color.yellow;
				Gizmos.DrawSphere(m_WayPoints[i].WayPointTransform.transform.position, gizmoSphereSize);
			}
			else if(m_WayPoints[i].WayPointType == WalkerWayPoint.eWayPointType.MergePoint)
			{
				Gizmos.color = Color.black;
				Gizmos.DrawSphere(m_WayPoints[i].WayPointTransform.transform.position, gizmoSphereSize);
			}
			else if(m_WayPoints[i].WayPointType == WalkerWayPoint.eWayPointType.SpawnPoint)
			{
				Gizmos.color = Color.green;
				Gizmos.DrawSphere(m_WayPoints[i].WayPointTransform.transform.position, gizmoSphereSize);
			}
			else if(m_WayPoints[i].WayPointType == WalkerWayPoint.eWayPointType.DespawnPoint)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(m_WayPoints[i].WayPointTransform.transform.position, gizmoSphereSize);
			}
			else if(m_WayPoints[i].WayPointType == WalkerWayPoint.eWayPointType.TriggerPoint)
			{
				Gizmos.color = Color.magenta;
				Gizmos.DrawSphere(m_WayPoints[i].WayPointTransform.transform.position, gizmoSphereSize);
			}
			else
			{
				Gizmos.color = Color.white; 
				Gizmos.DrawWireSphere(m_WayPoints[i].WayPointTransform.transform.position, 0.2f);
			}

		}
	}
}
