using UnityEngine;

/// <summary>
/// Registers this object with the tutorial manager and controls its first child, which must exist
/// before SetActive or the Start hide.
/// </summary>
public class FTUERegisteredGO : MonoBehaviour
{
    private GameObject child;
    [SerializeField]
    private bool childStartActive = true;
    private bool disableOnStart = true;

    private void Awake()
    {
        if ( transform.childCount > 0 )
        {
            child = transform.GetChild( 0 ).gameObject;
        }

        // FTUEManager.Current must already be set when this Awake runs.
        FTUEManager.Current.RegisterGameObject( gameObject );
    }

    private void Start()
    {
        // On Awake, GameObjects have their active states respected
        // Re-disable at start if set so
        // This way, we can see all the things in the editor and not manage a million GO's
        if (!childStartActive && disableOnStart )
        {
            child.SetActive( false );
        }
    }

    public void SetActive( bool state )
    {
        // A stage that sets the state before Start keeps it; Start will not hide the child.
        disableOnStart = false;
        child.SetActive( state );
    }
}
