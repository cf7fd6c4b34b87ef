/*
 * Shows or hides a target GameObject depending on whether a bound value is null, with an option to
 * invert the result.
 */
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine.ComponentModel;
using Turbine.Logging;

public class ActivateGameObjectWhenNotNull : MonoBehaviour
{
    [SerializeField]
    GameObject objectToChangeActiveStateOf;
    
    [SerializeField]
    bool invertOutcome;
    
    ILogger Log;
    void Awake()
    {
        Log = LogManager.GetLogger<ActivateGameObjectWhenNotNull>();
    }
    
    public object ObjectToCheckForNull
    {
        set
        {
            if( objectToChangeActiveStateOf == null )
            {
                Log.Error("On {0}, trying to set ActivateGameObjectWhenNotNull::objectToChangeActiveStateOf but its null. Doing nothing", gameObject.name);
                return;
            }
            
            // A non-null value gives true, and the XOR flips it when invertOutcome is set, so a
            // non-null value with invertOutcome true deactivates the target.
            objectToChangeActiveStateOf.SetActive(!( value == null ) ^ invertOutcome);
        }
    }
}
