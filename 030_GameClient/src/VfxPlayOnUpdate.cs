using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Turbine.Contracts;
using Turbine;
using GameShared;
using GameSharedV2;
using GameSharedV2.Network;
using Turbine.Logging;
using Turbine.Diagnostics;
using GameClient;

/// <summary>
/// Restarts the system whenever it stops, so it keeps playing.
/// </summary>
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
