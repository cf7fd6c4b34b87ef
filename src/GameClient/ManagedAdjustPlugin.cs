/*
 * Builds the Adjust analytics target during bootstrapping from per-audience, per-environment
 * configuration. The audience comes from the app's bundle identifier. The live flag and app token
 * are read for the current environment when there is one.
 */
using Turbine.Client;
using Turbine.Logging;

namespace GameClient
{
    /// <summary>
    /// A class that wraps the Adjust Plugin so that it can be used through the Bootstrap process
    /// </summary>
    public class ManagedAdjustPlugin : ClientBootstrapperManagedAnalyticsPlugin<AdjustPlugin>
    {
        private ILogger Log;
        public ManagedAdjustPlugin(AnalyticsManager analyticsManager) : base(analyticsManager)
        {
            Log = LogManager.GetLogger<ManagedAdjustPlugin>();
        }

        protected override IAnalyticsEventTarget CreatePlugin(ClientBootstrapper clientBootstrapper)
        {
            AnalyticsConfig.Audience audience = AnalyticsConfig.GetAudience(AppInfo.Version.BundleIdentifier);

            string isLive = null;
            if (clientBootstrapper.Environment != null)
            {
                // Without an environment, isLive stays null, which selects the Sandbox branch
                // below.
                isLive = AnalyticsConfig.GetValue(audience, clientBootstrapper.Environment.Id, AnalyticsConfig.AnalyticConfigKey.AC_IS_LIVE);
            }

            string adjustAppToken = null;
            if (clientBootstrapper.Environment != null)
            {
                adjustAppToken = AnalyticsConfig.GetValue(audience, clientBootstrapper.Environment.Id, AnalyticsConfig.AnalyticConfigKey.AC_ADJUST_APP_TOKEN_KEY);
            } else
            {
                adjustAppToken = string.Empty; //Default value
            }

            // A null or empty token only logs a warning; the plugin is still created with that
            // token.
            if (string.IsNullOrEmpty(adjustAppToken))
            {
                Log.Warn("Unable to get Adjust app token for this platform");
            }

            // Only the exact string "true" selects Production; "True", "1" or a missing value all
            // give Sandbox. Both branches use Error log level and event buffering.
            if (isLive != null && isLive.Equals("true"))
            {
                return new AdjustPlugin(adjustAppToken, com.adjust.sdk.AdjustEnvironment.Production, com.adjust.sdk.AdjustLogLevel.Error, true);
            } else
            {
                return new AdjustPlugin(adjustAppToken, com.adjust.sdk.AdjustEnvironment.Sandbox, com.adjust.sdk.AdjustLogLevel.Error, true);
			}

        }
    }
}
