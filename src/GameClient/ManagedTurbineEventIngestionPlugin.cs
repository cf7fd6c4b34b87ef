using System;
using Turbine.Logging;
using Turbine.Client;
using Turbine.Threading.Tasks;

namespace GameClient
{
    /// <summary>
    /// Manages the use of the Analytics Event Ingestion Plugin (BI)
    /// </summary>
    public class ManagedTurbineEventIngestionPlugin : ClientBootstrapperManagedAnalyticsPlugin<TurbineEventIngestionPlugin>
    {
        private IUnityTaskScheduler unityTaskScheduler;

        public ManagedTurbineEventIngestionPlugin(AnalyticsManager analyticsManager, IUnityTaskScheduler unityTaskScheduler) : base(analyticsManager)
        {
            this.unityTaskScheduler = unityTaskScheduler;
        }

        protected override IAnalyticsEventTarget CreatePlugin(ClientBootstrapper clientBootstrapper)
        {
            string endpoint = string.Empty;
            try
            {
                endpoint = AnalyticsConfig.GetBIEndpoint();
            }
            catch (NotImplementedException)
            {
                LogManager.GetLogger<ManagedTurbineEventIngestionPlugin>().Warn("Turbine event ingestion not enabled, missing endpoint.");
                return null;
            }

#if UNITY_IOS
            string platform = "ios";
#else
            string platform = "android";
            #endif

            TurbineEventIngestionPlugin BIPlugin = new TurbineEventIngestionPlugin(platform, new Uri(endpoint), unityTaskScheduler);

            unityTaskScheduler.QueueTask(() => { 
                //If no analytics GUID in PlayerPrefs
                if(UnityEngine.PlayerPrefs.HasKey(PlayerPrefsExtensions.AnalyticsGUID) == false || string.IsNullOrEmpty(UnityEngine.PlayerPrefs.GetString(PlayerPrefsExtensions.AnalyticsGUID)))
                {
                    //Create GUID
                    UnityEngine.PlayerPrefs.SetString(PlayerPrefsExtensions.AnalyticsGUID, Guid.NewGuid().ToString());
                }
                //Get GUID from PlayerPrefs
                BIPlugin.RegisterEventIngestor(UnityEngine.PlayerPrefs.GetString(PlayerPrefsExtensions.AnalyticsGUID));
            });

            return BIPlugin;
            
        }
    }
}
