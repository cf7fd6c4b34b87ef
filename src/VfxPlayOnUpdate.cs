/*
 * Restarts its particle system on any frame where it is not playing, so the effect keeps running
 * while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Turbine;
using GameShared;
using Turbine.Logging;
using Turbine.Diagnostics;
using GameClient;

public class VfxPlayOnUpdate : MonoBehaviour
{
	private ParticleSystem ps;

	void Awake()
	{
		ps = GetComponent<ParticleSystem>();
	}

	void Update()
	{
		if (!ps.isPlaying) {
			ps.Play ();
		}
	}
}
