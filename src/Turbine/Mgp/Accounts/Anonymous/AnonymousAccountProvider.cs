using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.Anonymous;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Turbine.Mgp.Accounts.Anonymous
{

    /// <summary>
    /// Provides Anonymous account recovery services.
    /// </summary>
    public class AnonymousAccountProvider : IAccountProvider, IAccountProviderParser
    {
        #region IAccountProvider Members

        public String Name { get { return "Anonymous"; } }
        public String RecoveryEndpoint { get { return "v1/recovery/anonymous"; } }

        AccountAccessInfo IAccountProvider.CreateAccountAccessInfo() { return CreateRecoveryOptions(); }

        /// <summary>
        /// Creates a new account access info specific to this account provider.
        /// </summary>
        /// <returns>A new account access info with the appropriate properties.</returns>
        public AnonymousAccountAccessInfo CreateRecoveryOptions()
        {
            // This is the only place an anonymous access info object is created.
            return new AnonymousAccountAccessInfo(this);
        }

        #endregion

        #region IAccountProviderParser Members

        /// <summary>
        /// Parses additional account information into an existing AccountInfo object.
        /// </summary>
        /// <param name="json">The json object containing account information.</param>
        /// <returns>Always null.</returns>
        public AccountInfo ParseAccountInfo(JsonSerializer jsonSerializer, JToken json)
        {
            // There is no Account Info for this service
            return null;
        }

        /// <summary>
        /// Returns null even for valid JSON, so callers must check for null.
        /// </summary>
        public AccountAccessInfo ParseAccountAccessInfo(JsonSerializer jsonSerializer, JToken json)
        {
            // There is no Account Access Info for this service
            return null;
        }

        #endregion
    }
}
