/*
 * Returns its GameObject to the pool once the particle system and its children have no live
 * particles, checking every frame and on disable. inPool, reset on enable, blocks a second return
 * until the object is taken out again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Turbine;
using GameShared;
using Turbine.Logging;
using Turbine.Diagnostics;
using GameClient;

public class VfxPoolReturnSelf : MonoBehaviour
{
	private ParticleSystem ps;
	private bool inPool;

	void Awake()
	{
		ps = GetComponent<ParticleSystem>();
	}

	private void OnEnable()
	{
		inPool = false;
	}

	private void OnDisable()
	{
		ReturnToPool();
	}

	private void Update()
	{
		ReturnToPool();
	}

	private void ReturnToPool()
	{
		if (inPool)
			return;
		
		if (!ps.IsAlive(true)) {
			PooledGameObject pooledObject = GetComponent<PooledGameObject>();
			// Only an object the pool marks as in use is returned.
			if (pooledObject.IsInUse) {
				pooledObject.Pool.ReturnObject(gameObject);
				inPool = true;
			}
		}
	}
}
