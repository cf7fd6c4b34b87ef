/*
 * Holds the attack button on the FTUE conquer map. Awake publishes it in Current and hides its
 * first child, and Activate shows that child again. A click hides the child and completes the
 * attack-highlight stage.
 */
using UnityEngine;

public class FTUEConquerMapAttackButton : MonoBehaviour {

    public static FTUEConquerMapAttackButton Current;
    private Transform child;

    void Awake() 
    {
        Current = this;
        child = transform.GetChild ( 0 );
        child.gameObject.SetActive ( false );    
    }

    public void Activate()
    {
        child.gameObject.SetActive ( true );
    }

    public void OnClick()
    {
        child.gameObject.SetActive ( false );
        FTUEManager.Current.CompleteStage ( GameShared.DataID.GetOrCreate ( "FTUEStage_ConquerAttackHighlight" ) );
    }
}
