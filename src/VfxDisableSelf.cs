/*
 * Deactivates its GameObject, rather than destroying it, once its particle system and children
 * have no live particles.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Turbine;
using GameShared;
using Turbine.Logging;
using Turbine.Diagnostics;
using GameClient;

public class VfxDisableSelf : MonoBehaviour
{
	private ParticleSystem ps;

	void Awake()
	{
		ps = GetComponent<ParticleSystem>();
	}

	void Update()
	{
		if (!ps.IsAlive()) {
			gameObject.SetActive(false);
		}
	}
}
