/*
 * Destroys its own GameObject once the effect ends. With destroyByDuration set, this happens when
 * the main duration has counted down, since a looping system may never stop being alive. Otherwise
 * it happens once no particles, including children's, remain. Disabling also destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Turbine;
using GameShared;
using Turbine.Logging;
using Turbine.Diagnostics;
using GameClient;


public class VfxDestroySelf : MonoBehaviour
{
	[SerializeField]
	[Tooltip("If The vfx is set to looping check this box!")]
	private bool destroyByDuration; 

	private ParticleSystem ps;
	private float duration;

	void Awake()
	{
		ps = GetComponent<ParticleSystem>();
		duration = ps.main.duration;
	}

	void Update()
	{
		if (destroyByDuration) {
			duration -= Time.deltaTime;

			if (duration <= 0)
				DestroyImmediate (this.gameObject);
		} else {
			if (!ps.IsAlive(true))
				DestroyImmediate (this.gameObject);
		}
	}

	void OnDisable()
	{
		Destroy (this.gameObject);
	}
}
