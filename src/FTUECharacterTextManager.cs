/*
 * Shows character dialog text for the tutorial and completes the current stage when the player
 * clicks. Awake publishes the instance in Current and hides the dialog. DisplayText remembers the
 * stage and opens the dialog only if it is not already showing, so consecutive texts reuse the
 * open dialog.
 */
using UnityEngine;

using GameClient;
using GameShared;

public class FTUECharacterTextManager : MonoBehaviour
{
    public static FTUECharacterTextManager Current;

    [SerializeField] private CharacterTextDialog dialog;

    private FTUEStage currentStage;

    private void Awake()
    {
        Current = this;
        this.dialog.gameObject.SetActive( false );
    }

    public void DisplayText( CharacterText charText, FTUEStage stage )
    {
        this.currentStage = stage;
        this.dialog.Initialize( charText, null );
        if ( !this.dialog.IsShowing )
        {
            this.dialog.Show();
        }
    }

    public void OnClick()
    {
        // With EnabledState set, the dialog stays open and the stage completes at once; otherwise
        // the dialog hides first and Finish runs as the hide callback.
        if ( currentStage.EnabledState )
        {
            this.Finish();
        }
        else
        {
            this.dialog.Hide( true, Finish );
        }
    }

    public void Finish()
    {
        FTUEManager.Current.CompleteStage( currentStage.DID );
    }
} 
