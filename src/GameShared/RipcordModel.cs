using System;
using System.Collections.Generic;
using System.Text;
using Avro.IO;

using Turbine;
using Turbine.Logging;

namespace GameShared
{
    public class RipcordModel
    {
        static readonly string prod = "prod";

        public static string ripcordEnabledExceptionText = "Invalid Operation: Ripcord Enabled";

        private ILogger log;
        private string currentEnvironment;
        private int clientVersion;

        private RipcordTable ripcordTable;
        /// <summary>
        /// Loaded lazily on first use, so static data need not be ready when the model is
        /// constructed.
        /// </summary>
        private RipcordTable RipcordTable
        {
            get { return ripcordTable ?? (ripcordTable = StaticDataProvider.Get<RipcordTable>()); }
        }

        public static RipcordModel Current
        {
            get
            {
                return ServiceProvider.Current.GetService<RipcordModel>();
            }
        }

        /// <summary>
        /// Overrides of the ripcord values
        /// </summary>
        private Dictionary<DataID, bool> overrideMapping = new Dictionary<DataID, bool>();

        /// <summary>
        /// Constructor used by service creation functions
        /// </summary>
        public RipcordModel()
        {
            log = LogManager.Current.GetLogger<RipcordModel>();
        }

        /// <summary>
        /// Sets the bootstrapper settings.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <param name="version">The version.</param>
        public void SetBootstrapperSettings(string environment, string version)
        {
            currentEnvironment = environment;

            log.Trace("version string is {0}",version);

            // find the changelist in the version number
            string[] versionParts = version.Split('.');
            foreach (var s in versionParts)
            {
                // any part with at least six characters is taken as the changelist
                if (s.Length >= 6)
                {
                    clientVersion = int.Parse(s);
                }
            }

            log.Trace("Environment {0} and version {1}", currentEnvironment, clientVersion);
        }

        /// <summary>
        /// Updates the ripcord overrides.
        /// </summary>
        /// <param name="overrides">The overrides.</param>
        public void UpdateRipcordOverrides(IRipcordCollection overrides)
        {
            // Overrides are only added or replaced, never cleared; if an entry fails, the catch
            // drops the rest of the batch while keeping the entries applied before it.
            if (overrides == null || overrides.ripcords == null) { return; }
            try
            {
                foreach (var kvp in overrides.ripcords)
                {
                    overrideMapping[DataID.GetOrCreate(kvp.Key)] = kvp.Value;
                }
            }
            catch
            {
                // if there's a problem updating the ripcords, the current 
                // values will be used.
                return;
            }
        }

        public void EnforceRipcord(string ripcordName)
        {
            // Throws when the ripcord is not enabled, so callers use this to guard operations.
            if (!IsRipcordEnabledForCurrentEnvironment(ripcordName))
            {
                throw new System.Exception(ripcordEnabledExceptionText);
            }
        }

        public bool IsRipcordFeedbackEnabledForProdEnvironment(string ripcordName)
        {
            return IsRipcordFeedbackEnabledForProdEnvironment(DataID.GetOrCreate(ripcordName));
        }

        public bool IsRipcordFeedbackEnabledForProdEnvironment(DataID ripcordDID)
        {
            try
            {
                // Feedback only applies in prod, and only for ripcords that are currently
                // disabled.
                if (currentEnvironment != prod)
                {
                    return false;
                }

                // if the ripcord is enabled, then we don't care about the prod feedback
                if (IsRipcordEnabledForCurrentEnvironment(ripcordDID))
                {
                    return false;
                }

                var ripcord = RipcordTable.Get(ripcordDID);
                if (ripcord == null)
                {
                    if (log == null)
                    {
                        log = LogManager.Current.GetLogger<RipcordTable>();
                    }
                    log.Error("Requested status for ripcord [{0}] but that is not a valid did, disabling", ripcordDID.Name);
                    return false;
                }

                // A clientVersion of 0 means no changelist was found in the version string, so the
                // client is treated as older than any ripcord.
                if ((clientVersion == 0) || (ripcord.ProdChangelist > clientVersion))
                {
                    return false;
                }
                return ripcord.ProdDisabledFeedback;
            }
            catch (System.Exception ex)
            {
                log.Error("Exception while attempting to access ripcord data\n{0}", ex);
                return false;
            }
        }

        public bool IsRipcordEnabledForCurrentEnvironment(string ripcordName)
        {
            return IsRipcordEnabledForCurrentEnvironment(DataID.GetOrCreate(ripcordName));
        }

        /// <summary>
        /// Any failure, including an unknown ripcord, resolves to disabled.
        /// </summary>
        public bool IsRipcordEnabledForCurrentEnvironment(DataID ripcordDID)
        {
            try
            {
                var ripcord = RipcordTable.Get(ripcordDID);
                if (ripcord == null)
                {
                    log.Error("Requested status for ripcord [{0}] but that is not a valid did, disabling", ripcordDID.Name);
                    return false;
                }

                // In prod a client older than the ripcord's ProdChangelist never gets the feature,
                // whatever the overrides say.
                if ((currentEnvironment == prod) &&
                    ((clientVersion == 0) || (ripcord.ProdChangelist > clientVersion)))
                {
                    return false;
                }

                bool overrideValue = false;
                // Check if a ripcord override exists
                if (overrideMapping.TryGetValue(ripcordDID, out overrideValue))
                {
                    // If it exists, override and return this value here
                    if(false == overrideValue)
                    {
                        return false;
                    }
                    return GetPrereqEnabledForEnvironment(ripcord);
                }

                // Check if the ripcord's environment is active.
                if (!ripcord.EnvironmentToEnabledMapping.ContainsKey(currentEnvironment))
                {
                    return false;
                }
                if (!ripcord.EnvironmentToEnabledMapping[currentEnvironment])
                {
                    return false;
                }

                // Maintain a value based on whether all the pre-reqs are also set
                return GetPrereqEnabledForEnvironment(ripcord);

            }
            catch
            {
                return false;
            }
        }

        // Check that the ripcord passed in and all the DID's requirements are enabled, if the boolean that is returned is 
        // true we maintain the boolean approach. Given that at runtime we wish to continue verifying the prereqs are all
        // enabled no matter what other ripcords were disabled for the test environment.  In other words, whether the feature is enabled or 
        // disabled in another environment, we still maintain this list so that in the test for the prereqs we maintain the ability to fail out
        private bool GetPrereqEnabledForEnvironment(Ripcord ripcord)
        {
            if (ripcord.RequiredRipcords == null)
            {
                return true;
            }

            foreach(var did in ripcord.RequiredRipcords)
            {
                if(!IsRipcordEnabledForCurrentEnvironment(did))
                {
                    return false;
                }
            }

            return true;
        }

        public string ToString()
        {
            var sb = new StringBuilder();
            try
            {
                sb.AppendLine(String.Format("Environment is {0}", this.currentEnvironment));

                // this loop is ripe for throwing an error, dictionary might be enumerated while being edited
                foreach (Ripcord ripcord in this.RipcordTable.Values)
                {
                    sb.AppendLine(String.Format("{0} is enabled: {1}", ripcord.DID.Name, IsRipcordEnabledForCurrentEnvironment(ripcord.DID)));
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.ToString());
            }
            return sb.ToString();
        }
    }
}
