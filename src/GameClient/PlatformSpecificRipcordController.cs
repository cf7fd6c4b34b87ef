/*
 * Unity component that shows or hides its game object from a per-platform ripcord flag. On Android
 * or iPhone it looks up the matching serialized ripcord name in the ripcord model. In the Windows
 * or macOS editor it uses a serialized editor switch instead. On any other platform it logs an
 * error and disables itself.
 */
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.UI;
using GameShared;
using Turbine.Unity.UI;
using Turbine.Logging;

namespace GameClient
{
	public class PlatformSpecificRipcordController : MonoBehaviour
	{
		[SerializeField]
		protected string ripcordNameIOS;
		[SerializeField]
		protected string ripcordNameAndroid;
        protected ILogger log;

        [SerializeField]
        protected bool activeInEditor = true;

		protected void Awake()
		{
			// The logger is requested for RipcordController rather than this class, so its
			// messages go to that logger's category.
			log = LogManager.Current.GetLogger<RipcordController>();
			if( string.IsNullOrEmpty( ripcordNameIOS ) || string.IsNullOrEmpty( ripcordNameAndroid ) )
			{
				log.Error( "Ripcord Controller on [{0}] was not provided a ripcord name for iOS or Android and will always disable", gameObject.name );
			}
		}

		protected void OnEnable()
		{
			// if no ripcord names provided by this point, early out
			if( string.IsNullOrEmpty( ripcordNameIOS ) || string.IsNullOrEmpty( ripcordNameAndroid ) )
			{
				gameObject.SetActive( false );
				return;
			}

            // Both names are known to be set here, and unknown platforms return before the lookup,
            // so an empty name is never passed to the ripcord model.
            string ripcordToSetActive = string.Empty;
			// check current build target
			switch( Application.platform )
			{
                case RuntimePlatform.Android:
						{
                            ripcordToSetActive = ripcordNameAndroid;
							break;
						}
                case RuntimePlatform.IPhonePlayer:
						{
                            ripcordToSetActive = ripcordNameIOS;
							break;
						}
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
						{
                            // Editor play never consults the ripcord model, so in the editor only
                            // activeInEditor decides visibility.
                            gameObject.SetActive( activeInEditor );
							return;
                        }
                default:
                        {
                            log.Error("Unrecognized runtime platform [{0}], disabling object [{1}]", Application.platform.ToString(), gameObject.name );
                            gameObject.SetActive(false);
                            return;
                        }
			}

			gameObject.SetActive( RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment( ripcordToSetActive ) );
		}
	}
}
