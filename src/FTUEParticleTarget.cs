/*
 * Counts a UI number up as resource particles land, firing an Animator trigger and spawning an
 * optional effect on each arrival.
 */
using UnityEngine;
using UnityEngine.UI;

public class FTUEParticleTarget : MonoBehaviour
{
    [SerializeField]
    private Text text;
    private int startValue;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private GameObject particles;

    public void FirstParticleArrived( int value )
    {
        // Remembers the number before any particle adds to it.
        startValue = System.Convert.ToInt32( text.text );
        ParticleArrived( value );
    }

    public void LastParticleArrived( int value, int totalValue )
    {
        ParticleArrived( value );
        // Overwrites the running sum so the remainder of the integer division is not lost. For
        // example, 10 spread over 9 particles adds 1 each, 9 in all, and this line then sets start
        // + 10.
        text.text = (startValue + totalValue).ToString();
    }

    public void ParticleArrived( int value )
    {
        if ( animator != null )
        {
            animator.SetTrigger( "Activate" );
        }

        if ( particles != null )
        {
            var gObject = Instantiate( particles, transform, true );
            gObject.SetActive( true );
        }

        text.text = (System.Convert.ToInt32( text.text ) + value).ToString();
    }
}
