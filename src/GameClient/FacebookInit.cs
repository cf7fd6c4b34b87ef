#if ENABLED_FACEBOOK_SDK
using UnityEngine;
using Facebook.MiniJSON;
using Turbine.Logging;
using Turbine.Resources;
using Facebook.Unity;

namespace GameClient
{
	public class FacebookInit
	{
        private static readonly int DevIndex = 1;
        private static readonly int ProdIndex = 2;
        private static readonly int MiabIndex = 0;

        public static void Initialize()
        {
            EnvironmentActionUtility.EnvironmentBasedAction(DevAppIDAction, ProdAppIDAction, MiabAppIDAction, DevAppIDAction);

            if (!FB.IsInitialized)
            {
                // Initialize the Facebook SDK
                FB.Init(InitCallback, null, null);
            }
            else
            {
                // Already initialized, signal an app activation App Event
                FB.ActivateApp();
            }           
        }


        private static void DevAppIDAction()
        {
            FacebookSettings.SelectedAppIndex = DevIndex; 
        }
        private static void ProdAppIDAction()
        {
            FacebookSettings.SelectedAppIndex = ProdIndex; 
        }
        private static void MiabAppIDAction()
        {
            FacebookSettings.SelectedAppIndex = MiabIndex; 
        }

        private static void InitCallback()
        {
            if (FB.IsInitialized)
            {
                // Signal an app activation App Event
                FB.ActivateApp();
            }
            else
            {
                LogManager.GetLogger<FacebookInit>().Error("Failed to Initialize the Facebook SDK");
            }
        }

	}
}
#endif
