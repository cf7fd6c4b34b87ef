using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameShared;
using Turbine.Logging;
using Turbine.Unity;

/// <summary>
/// Shown only when the named ripcord has feedback enabled for the prod environment, so UI can
/// explain a disabled feature.
/// </summary>
public class RipcordProdDisabledFeedbackController : MonoBehaviour
{
	[SerializeField]
	private string ripcordName;

	private void Awake()
	{
		ILogger log = LogManager.Current.GetLogger<RipcordController>();
		if (string.IsNullOrEmpty( ripcordName ) )
		{
			log.Error( "Ripcord Controller on [{0}] was not provided a ripcord name and will always disable", gameObject.name );
		}
	}

	private void OnEnable()
	{
		// With no name the object is always hidden, as Awake logs.
		if (string.IsNullOrEmpty(ripcordName))
		{
			gameObject.SetActive( false );
			return;
		}

		//This is only used for ripCords which were disabled via config. This allows us to display UI
		if(RipcordModel.Current.IsRipcordFeedbackEnabledForProdEnvironment(ripcordName))
			gameObject.SetActive( true );
		else
			gameObject.SetActive( false );
	}
}
