using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.Facebook;
using Turbine.Json;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Turbine.Mgp.Accounts.Facebook
{
    /// <summary>
    /// Provides Facebook account recovery services.
    /// </summary>
    public class FacebookAccountProvider : IAccountProvider, IAccountProviderParser
    {
        #region IAccountProvider Members

        /// <summary>
        /// This must match the Name in FacebookFindAssociatedPlayerSearchCriteria.
        /// </summary>
        public String Name { get { return "Facebook"; } }
        public String RecoveryEndpoint { get { return "v1/recovery/facebook"; } }

        AccountAccessInfo IAccountProvider.CreateAccountAccessInfo() { return CreateRecoveryOptions(); }

        /// <summary>
        /// Creates a new account access info specific to this account provider.
        /// </summary>
        /// <returns>A new account access info with the appropriate properties.</returns>
        public FacebookAccountAccessInfo CreateRecoveryOptions()
        {
            return new FacebookAccountAccessInfo(this);
        }

        #endregion

        #region IAccountProviderParser Members

        /// <summary>
        /// Parses additional account information into an existing AccountInfo object.
        /// </summary>
        /// <param name="json">The json object containing facebook account information.</param>
        /// <returns>The updated AccountInfo object.</returns>
        public AccountInfo ParseAccountInfo(JsonSerializer jsonSerializer, JToken json)
        {
            Guard.Argument.IsNotNull(json, nameof(json));
            // Each call returns a new object filled only from the given JSON.
            FacebookAccountInfo accountInfo = new FacebookAccountInfo(this);
            json.PopulateObject(jsonSerializer, accountInfo);
            return accountInfo;
        }

        public AccountAccessInfo ParseAccountAccessInfo(JsonSerializer jsonSerializer, JToken json)
        {
            Guard.Argument.IsNotNull(json, nameof(json));
            // Fields absent from the JSON stay null.
            FacebookAccountAccessInfo accountAccessInfo = new FacebookAccountAccessInfo(this);
            json.PopulateObject(jsonSerializer, accountAccessInfo);
            return accountAccessInfo;
        }

        #endregion
    }
}
