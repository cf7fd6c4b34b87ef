/*
 * Builds the Swrve analytics target during bootstrapping from the app id, API key and GCM sender
 * id configured for the current audience and environment.
 */
using Turbine.Client;

namespace GameClient
{
	public class ManagedSwrvePlugin : ClientBootstrapperManagedAnalyticsPlugin<SwrvePlugin>
	{
		public ManagedSwrvePlugin(AnalyticsManager analyticsManager) : base(analyticsManager)
		{
		}
		protected override IAnalyticsEventTarget CreatePlugin(ClientBootstrapper clientBootstrapper)
		{
            AnalyticsConfig.Audience audience = AnalyticsConfig.GetAudience(AppInfo.Version.BundleIdentifier);

            // The app id is stored as text, so int.Parse throws if the configured value is null or
            // not a whole number, for example "12a".
            int apiId = int.Parse(AnalyticsConfig.GetValue(audience, clientBootstrapper.Environment.Id, AnalyticsConfig.AnalyticConfigKey.AC_SWRVE_APP_ID_KEY));
            string apiKey = AnalyticsConfig.GetValue(audience, clientBootstrapper.Environment.Id, AnalyticsConfig.AnalyticConfigKey.AC_SWRVE_API_ID_KEY);
			string gcmSenderID = AnalyticsConfig.GetValue(audience, clientBootstrapper.Environment.Id, AnalyticsConfig.AnalyticConfigKey.AC_GCM_SENDER_ID);

			return new SwrvePlugin(apiId, apiKey, gcmSenderID);
		}
	}
}
