/*
 * Unity component that, each time it is enabled, keeps its game object active only if the ripcord
 * model reports its serialized ripcord name as enabled for the current environment. A missing name
 * logs an error in Awake and disables the object.
 */
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameShared;
using Turbine.Client;
using Turbine.Game;
using Turbine.Logging;
using Turbine.Unity;

public class RipcordController : MonoBehaviour
{
	[SerializeField]
	protected string ripcordName;

	protected ClientBootstrapper bootStrapper; 

	private void Awake()
	{
		ILogger log = LogManager.Current.GetLogger<RipcordController>();
		if (string.IsNullOrEmpty( ripcordName ) )
		{
			log.Error( "Ripcord Controller on [{0}] was not provided a ripcord name and will always disable", gameObject.name );
		}
	}

	protected virtual void OnEnable()
	{
		if (string.IsNullOrEmpty(ripcordName))
		{
			gameObject.SetActive( false );
			return;
		}

	    gameObject.SetActive(RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(ripcordName));
	}
}
