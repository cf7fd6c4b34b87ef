/*
 * On each particle arrival, triggers Activate on the animator and spawns an active child copy of
 * particles.
 */
using UnityEngine;

public class ParticleTarget : MonoBehaviour
{
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private GameObject particles;

	public void ParticleArrived()
	{
		if (animator != null)
			animator.SetTrigger("Activate");

		if(particles != null)
        {
			GameObject newParticle = GameObject.Instantiate(particles,this.transform,false);
			newParticle.SetActive(true);
        }

	}
}
