/*
 * Shows its first child only while the FTUE manager is in the serialized mode; it registers in
 * Awake, so FTUEManager.Current must already exist.
 */
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity;
using GameClient;
using UnityEngine;

public class FTUEModeMonitor : MonoBehaviour
{
	[SerializeField]
	private FTUEMode mode;
	private Transform child;

	void Awake()
	{
		this.child = transform.GetChild(0);
		FTUEManager.Current.RegisterModeMonitor(this.mode, this);
	}

	public void SetActiveState(bool state)
	{
		this.child.gameObject.SetActive(state);
	}
}
