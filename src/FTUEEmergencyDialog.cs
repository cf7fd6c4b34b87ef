/*
 * Displays a one-button message box during the tutorial, reachable from anywhere through the
 * static ShowDialog. The required FTUERegisteredGO registers this object with FTUEManager.
 * ShowDialog finds the object again by the name recorded in Awake, then fills in the text and
 * rewires the button.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using GameClient;
using Turbine.Logging;

[RequireComponent( typeof( FTUERegisteredGO ) )]
public class FTUEEmergencyDialog : MonoBehaviour
{
    /// <summary>
    /// Static, so it holds the name of the last dialog that woke with all its fields set.
    /// </summary>
    private static string GameObjectName;

    public GameObject dialogBox;
    public Text textObject;
    public Button button;


    private void Awake()
    {
        if ( dialogBox == null || textObject == null || button == null )
        {
            LogManager.GetLogger<FTUEEmergencyDialog>().Error( "Dialog Box {0} has missing public properties. Disabling.", this.name );
            // Removes only this component, and returns before GameObjectName is set.
            Destroy( this );
            return;
        }

        GameObjectName = this.name;
        dialogBox.SetActive( false );
    }

    public static void ShowDialog( string message, Action buttonAction = null )
    {
        var emergencyDialog = FTUEManager.Current.GetRegisteredGameObject( GameObjectName );
        if (emergencyDialog == null)
        {
            LogManager.GetLogger<FTUEEmergencyDialog>().Error( "No Emergency Dialog registered in the FTUE. Cannot show Dialog." );
            return;
        }

        FTUEEmergencyDialog dialog = emergencyDialog.GetComponent<FTUEEmergencyDialog>();
        dialog.ShowDialogInternal( message, buttonAction );
    }

    private void ShowDialogInternal( string message, Action buttonAction = null )
    {
        dialogBox.SetActive( true );
        textObject.text = message;
        // Clear existing listeners
        button.onClick.RemoveAllListeners();
        // CloseDialog is added first, so the box hides before the caller's action runs. Clearing
        // the listeners beforehand keeps actions from earlier calls from firing again.
        button.onClick.AddListener( CloseDialog );
        if ( buttonAction != null )
        {
            button.onClick.AddListener( () => buttonAction() );
        }
    }

    private void CloseDialog()
    {
        dialogBox.SetActive( false );
    }
}
