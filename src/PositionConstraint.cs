/*
 * Each frame this object follows the target's world position while its world rotation is held at
 * zero, so it never inherits a parent's rotation. Awake snaps it into place before the first
 * frame.
 */
using UnityEngine;
using Turbine.Logging;
using GameShared;
using Turbine.Threading.Deferrable;
using Turbine.Bindings;
using Turbine;
using Turbine.Diagnostics;

public class PositionConstraint : MonoBehaviour
{
	[SerializeField]
	private Transform	m_TargetLocation;

	private Vector3		m_SelfAngles = Vector3.zero;
	
	private void Awake()
	{
		m_SelfAngles = Vector3.zero;

		if(m_TargetLocation != null)
			transform.position = m_TargetLocation.position;
	}

	private void Update()
	{
		transform.eulerAngles = m_SelfAngles;

		if(m_TargetLocation != null)
			transform.position = m_TargetLocation.position;
	}
}
