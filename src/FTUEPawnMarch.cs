/*
 * Animates a pawn marching along a drawn path to its first target and triggers an attack effect on
 * arrival. When returnsHome is set, the pawn marches back after a delay while every target plays
 * its death animation. Update steps through the arrived, attacked and goingHome flags. It reuses
 * time first as march progress from 0 to 1, then as seconds waited.
 */
using System.Collections.Generic;
using UnityEngine;

public class FTUEPawnMarch : MonoBehaviour
{
    [SerializeField]
    private GameObject path;

    [SerializeField]
    private GameObject attackVFX;

    [SerializeField]
    private float timeToMarch = 3.0f;

    [SerializeField]
    private float attackDelay = 2.0f;

    [SerializeField]
    public List<GameObject> targets;

    [SerializeField]
    private bool returnsHome;

    [SerializeField]
    private Vector3[] linePositions;

    private bool arrived;
    private bool attacked;
    private bool goingHome;
    private LineRenderer lineRenderer;
    Vector3 origin;
    Vector3 destination;
    private float time;

    private void Awake()
    {
        lineRenderer = path.GetComponent<LineRenderer>();

        origin = transform.position;
        // Stops slightly offset from the first target; targets needs at least one entry.
        destination = targets[0].transform.position + new Vector3( 0.5f, 0f, -0.5f );
        lineRenderer.SetPositions( linePositions );
    }

    private void Update()
    {
        if ( !arrived )
        {
            // time grows by 1 every timeToMarch seconds, so it serves as the lerp fraction, which
            // Lerp clamps at 1.
            time += Time.deltaTime / timeToMarch;
            transform.position = Vector3.Lerp( origin, destination, time );

            if ( Vector3.Distance( transform.position, destination ) < 0.1 )
            {
                arrived = true;
                path.SetActive( false );
            }
        }
        else
        {
            // After the march home, nothing more happens.
            if ( goingHome ) return;

            if ( !attacked )
            {
                attackVFX.SetActive( true );
                attacked = true;
                time = 0;
            }
            else
            {
                // Without returnsHome, the pawn stays at the target after attacking.
                if ( !returnsHome ) return;

                time += Time.deltaTime;

                if ( time > attackDelay )
                {
                    time = 0;
                    arrived = false;
                    goingHome = true;
                    // Swaps the endpoints so the same lerp code walks the pawn back to its start.
                    Vector3 temp = origin;
                    origin = destination;
                    destination = temp;

                    // Redraws the path for the return leg; linePositions needs at least two
                    // entries.
                    lineRenderer.SetPosition( 0, linePositions[1] );
                    lineRenderer.SetPosition( 1, Vector3.zero );
                    path.SetActive( true );

                    for ( int i = 0; i < targets.Count; ++i )
                    {
                        targets[i].GetComponent<Animator>().SetTrigger( "Death" );
                    }
                }
            }
        }
    }
}
