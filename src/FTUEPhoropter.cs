/*
 * Plays a transition effect on the first child object and calls back after a delay. StartAnimation
 * shows the child and calls back after startDelay. EndAnimation fires the child's Animator End
 * trigger, waits endDelay, hides the child and then calls back. Current is set in Awake so stages
 * can reach the instance without a reference.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Events;

public class FTUEPhoropter : MonoBehaviour
{
    public static FTUEPhoropter Current;

    [SerializeField]
    private float startDelay = 1.0f;
    [SerializeField]
    private float endDelay = 1.0f;

    private void Awake()
    {
        Current = this;
    }

    public void StartAnimation( UnityAction callback )
    {
        transform.GetChild( 0 ).gameObject.SetActive( true );
        StartCoroutine( StartDelay( callback ) );
    }

    IEnumerator StartDelay( UnityAction callback )
    {
        yield return new WaitForSeconds( this.startDelay );
        callback();
    }

    public void EndAnimation( UnityAction callback )
    {
        transform.GetChild( 0 ).GetComponent<Animator>().SetTrigger( "End" );
        StartCoroutine( EndDelay( callback ) );
    }

    IEnumerator EndDelay( UnityAction callback )
    {
        yield return new WaitForSeconds( this.endDelay );
        transform.GetChild( 0 ).gameObject.SetActive( false );
        callback();
    }
}
