/*
 * Steers a particle system's particles onto an FTUEParticleTarget and moves a resource amount from
 * this object's text to the target's text as they fly. Each physics step it counts newly emitted
 * particles and lowers the source text by one share per particle. It then pulls every live
 * particle toward the target and counts it as arrived once close, which makes the target add the
 * same share. The amount and particle count come from the Inspector or from SetValues, which also
 * resets both counters.
 */
using UnityEngine;
using UnityEngine.UI;

public class FTUEParticleToTarget : MonoBehaviour
{
    private ParticleSystem pSys;
    private ParticleSystem.Particle[] particles;

    [SerializeField]
    private Text text;
    [SerializeField]
    private FTUEParticleTarget target;

    [SerializeField]
    private float targetOffset = 0.5f;

    [SerializeField]
    private int totalResourceAmount;
    private int totalParticleCount;
    /// <summary>
    /// Integer share per particle; the remainder is settled by the last created and last arrived
    /// particles.
    /// </summary>
    private int amountPerParticle;
    
    private int currentParticleCount;

    private int totalCreated;
    private int TotalCreated
    {
        get { return totalCreated; }
        set
        {            
            var previousValue = TotalCreated;
            totalCreated = value;

            // A reset to zero changes no text.
            if ( TotalCreated == 0 )
            {
                return;
            }

            // The final creation sets the source text to 0 instead of subtracting, which covers
            // the integer-division remainder.
            if ( TotalCreated == totalParticleCount )
            {
                LastParticleCreated();
            }
            else
            {
                ParticleCreated( TotalCreated - previousValue );
            }
        }
    }

    private int totalArrived;
    private int TotalArrived
    {
        get { return totalArrived; }
        set
        {
            totalArrived = value;

            // Zero is the reset value; counts past the expected total change nothing.
            if ( totalArrived == 0 || totalArrived > totalParticleCount )
            {
                return;
            }

            if ( totalArrived == 1 )
            {
                target.FirstParticleArrived( amountPerParticle );
            }
            else if ( totalArrived == totalParticleCount )
            {
                target.LastParticleArrived( amountPerParticle, totalResourceAmount );
            }
            else
            {
                target.ParticleArrived( amountPerParticle );
            }
        }
    }


    private void Awake()
    {
        pSys = GetComponent<ParticleSystem>();

        var emissionModule = pSys.emission;
        // Use an FTUE resource with 10 wood amount --> 5 * 2 - 1 = 9 particles

        totalParticleCount = (int)( emissionModule.rateOverTime.constant * pSys.main.duration ) - 1;

        // Emission rate times duration must be greater than 1, so that this divisor is positive.
        amountPerParticle = totalResourceAmount / totalParticleCount;
    }

    public void SetValues( int resourceAmount )
    {
        totalResourceAmount = resourceAmount;

        pSys = GetComponent<ParticleSystem>();
        var emissionModule = pSys.emission;
        totalParticleCount = (int)( emissionModule.rateOverTime.constant * pSys.main.duration ) - 1;

        amountPerParticle = totalResourceAmount / totalParticleCount;

        // Both setters return early on zero, so the reset fires no callbacks.
        TotalArrived = 0;
        TotalCreated = 0;
    }

    private void FixedUpdate()
    {
        var previousCount = currentParticleCount;
        currentParticleCount = pSys.particleCount;

        CheckParticleCreated( currentParticleCount );

        if ( particles == null || previousCount != currentParticleCount)
        {
            // The buffer is allocated on first use and sized again when the live count changes.
            particles = new ParticleSystem.Particle[currentParticleCount];
        }

        pSys.GetParticles( particles );

        var tPosition = target.transform.position;
        // The target is taken at this object's depth so particles move only in x and y; the
        // distance test compares only x and y.
        tPosition.z = transform.position.z;

        if ( particles != null && particles.Length != 0 )
        {
            for ( int i = 0; i < particles.Length; i++ )
            {
                var timeRemaining = particles[i].remainingLifetime;
                if ( timeRemaining > 0 )
                {
                    if ( Vector2.Distance(particles[i].position, tPosition) > targetOffset && timeRemaining > 0.01f)
                    {
                        // Each step covers the fraction deltaTime / remainingLifetime of the gap,
                        // aiming to land as the lifetime runs out. With 0.02 s of a remaining 0.5
                        // s, that is 4% of the distance.
                        particles[i].position = Vector3.Lerp( particles[i].position, tPosition, Time.deltaTime / timeRemaining );
                    }
                    else
                    {
                        // Close enough, or nearly expired: the particle is counted once, snapped
                        // onto the target and given zero lifetime, so the system removes it.
                        TotalArrived++;
                        particles[i].position = tPosition;
                        particles[i].remainingLifetime = 0.0f;
                    }
                }
            }
        }

        pSys.SetParticles( particles, currentParticleCount );        
    }

    private void CheckParticleCreated( int currentParticles)
    {
        // Arrived particles have left the live count, so adding them back gives everything emitted
        // so far. For example, 3 alive plus 2 arrived against 4 created raises TotalCreated to 5.
        var particlesOnSystem = currentParticles + TotalArrived;
        if ( particlesOnSystem > TotalCreated )
        {
            TotalCreated += particlesOnSystem - TotalCreated;
        }
    }

    private void ParticleCreated( int count )
    {
        if ( text != null )
        {
            var newValue = System.Convert.ToInt32( text.text ) - ( amountPerParticle * count );

            // Floored at 0.
            text.text = ( newValue >= 0 ) ? newValue.ToString() : "0";
        }
    }

    private void LastParticleCreated()
    {
        if ( text != null )
        {
            text.text = "0";
        }
    }
}
