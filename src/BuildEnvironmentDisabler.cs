/*
 * Each time the object is enabled, decides whether it stays active based on serialized flags for
 * the dev and mgp-in-a-box environments. It chooses a keep-enabled or disable action for each of
 * these and passes them to the shared environment utility. If that call returns false, the object
 * is disabled anyway. Subclasses can override Awake, Disable and KeepEnabled.
 */
using UnityEngine;
using Turbine;
using Turbine.Client;
using Turbine.Logging;

/// <summary>
/// Used to determine if a gameobject should be set active based on the current build environment
/// </summary>
public class BuildEnvironmentDisabler : MonoBehaviour
{
    [SerializeField]
    protected bool devEnabled = false;

    [SerializeField]
    protected bool miabEnabled = true;

    protected static readonly string dev = "dev";
    protected static readonly string miab = "mgp-in-a-box";

    protected ClientBootstrapper clientBootstrapper;
    protected Turbine.Logging.ILogger Log { get; set; }

    protected virtual void Awake()
    {
        Log = LogManager.Current.GetLogger<BuildEnvironmentDisabler>();
        // GetService is used here rather than GetRequiredService, and the logging in Disable and
        // KeepEnabled reads Environment from this field.
        clientBootstrapper = Turbine.ServiceProvider.Current.GetService<ClientBootstrapper>();
    }

    protected void OnEnable()
    {
        PerformActions();
    }

    protected void PerformActions()
    {
        System.Action devAction = KeepEnabled;
        if (!devEnabled)
        {
            devAction = Disable;
        }

        System.Action miabAction = KeepEnabled;
        if (!miabEnabled)
        {
            miabAction = Disable;
        }

        // The middle environment argument is passed as null. A false result disables the object.
        if (!GameClient.EnvironmentActionUtility.EnvironmentBasedAction(devAction, null, miabAction))
        {
            Disable();
        }
    }

    protected virtual void Disable()
    {
        Log.Warn("Build Environment Disabler has disabled {0} for environment {1}", gameObject.name, clientBootstrapper.Environment.Id);
        gameObject.SetActive(false);
    }

    protected virtual void KeepEnabled()
    {
        Log.Warn("Build Environment Disabler has left enabled {0} for environment {1}", gameObject.name, clientBootstrapper.Environment.Id);
    }
}
