/*
 * Pulls the live particles of this object's ParticleSystem toward target each fixed step. It
 * reports the undelivered part of AmountToDeliver to CurrencyModel as a delayed quantity, which
 * drops as particles arrive and reaches zero at the last one. Setting AmountToDeliver restarts the
 * delay timer and splits the amount across the particle count computed in Awake.
 */
using UnityEngine;
using GameClient;

public class ParticleToTarget : MonoBehaviour
{
	public CurrencyModelEntry CurrencyModel;
	
	[SerializeField]
	private float initialDelay = 0;
	private float delayTimer = 0;
	private long _amountToDeliver;
	public long AmountToDeliver
	{
		get
		{
			return _amountToDeliver;
		}
		set
		{
			_amountToDeliver = value;
			amountRemaining = AmountToDeliver;
			// Integer division: 100 over 19 particles gives 5 each.
			amountPerParticle = AmountToDeliver / totalParticleCount;
			CurrencyModel.UpdateDelayedQuantity(this, AmountToDeliver);
			delayTimer = initialDelay;
		}
	}
	long amountRemaining;
	long amountPerParticle;

	ParticleSystem pSys;
	ParticleSystem.Particle[] particles;
	public ParticleTarget target;
	private int totalParticleCount;
	private int currentParticleCount = 0;

	private int TotalCreated=0;
	private int TotalArrived=0;


	[SerializeField]
	private float targetOffset = 0.5f;

	private int totalCreated
	{
		get
		{
			return TotalCreated;
		}
		set
		{
			TotalCreated = value;
		}
	}
	private int totalArrived
	{
		get
		{
			return TotalArrived;
		}
		set
		{
			TotalArrived = value;
			if (totalCreated == 0)
				return;
			// Example with 100 over 19 particles: after 3 arrivals, 85 remains; the nineteenth
			// arrival reports 0.
			if (totalArrived == 0 || totalArrived >= totalParticleCount)
				CurrencyModel.UpdateDelayedQuantity(this, 0);
			else
			{
				target.ParticleArrived();
				this.amountRemaining = AmountToDeliver - (totalArrived * amountPerParticle);
				CurrencyModel.UpdateDelayedQuantity(this, amountRemaining);
			}
		}
	}




	void Awake()
	{
		pSys = this.GetComponent<ParticleSystem>();
		var emission = pSys.emission;
		// The expected count is rate times duration minus one; for example, 10 per second over 2
		// seconds gives 19. When that is zero or less, the first burst's minimum count is used
		// instead.
		totalParticleCount = (int)(emission.rateOverTime.constant * pSys.main.duration) - 1;
		if (totalParticleCount <= 0)
		{
			var bursts = new ParticleSystem.Burst[1];
			emission.GetBursts(bursts);
			totalParticleCount = bursts[0].minCount;
		}
	}
	
	
	void OnEnable()
	{
		// totalCreated is reset first, so the totalArrived setter returns early and reports
		// nothing.
		totalCreated = 0;
		totalArrived = 0;
	}
	
	void FixedUpdate()
	{
		delayTimer-=Time.deltaTime;
		if (delayTimer > 0)
		{
			return;
		}

		int prevCount=currentParticleCount;
		currentParticleCount = pSys.particleCount;

		CheckParticleCreated(currentParticleCount);

		// The buffer is allocated on first use and reallocated only when the count changes, to
		// avoid an allocation every step.
		if (particles == null || prevCount != currentParticleCount)
			particles = new ParticleSystem.Particle[currentParticleCount];

		pSys.GetParticles(particles);
		Vector3 targetPos = target.transform.position;
		targetPos.z = this.transform.position.z;

		if (particles != null && particles.Length > 0)
		{
			for (int i = 0; i < particles.Length; i++)
			{
				float RLT = particles[i].remainingLifetime;
				if (RLT > 0)
				{
					if (Vector2.Distance(particles[i].position, targetPos) > targetOffset && RLT > 0.01f)
					{
						// Moving by a fraction deltaTime/remainingLifetime of the gap, e.g.
						// 0.02/0.5 = 4% per step, closes in as the lifetime runs out.
						particles[i].position = Vector3.Lerp(particles[i].position, targetPos, Time.deltaTime /RLT);
					}
					else
					{
						// Particles within targetOffset in x and y, or almost expired, count as
						// arrived and are killed at the target.
						totalArrived++;
						particles[i].position = targetPos;
						particles[i].remainingLifetime = 0;
					}
				}
			}

		}

		// Writes back the moved positions and zeroed lifetimes.
		pSys.SetParticles(particles, currentParticleCount);
	}

	private void CheckParticleCreated(int currentParticles)
	{
		// Live plus arrived particles give a lower bound on how many were created, so totalCreated
		// only grows.
		int maxTotal = currentParticles  + totalArrived;
		if (maxTotal > totalCreated)
		{
			this.totalCreated += maxTotal - totalCreated;
		}
	}
}
