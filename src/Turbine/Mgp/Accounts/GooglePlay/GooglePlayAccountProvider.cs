using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.GooglePlay;
using Turbine.Json;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Turbine.Mgp.Accounts.GooglePlay
{

    /// <summary>
    /// Provides GooglePlay account recovery services.
    /// </summary>
    public class GooglePlayAccountProvider : IAccountProvider, IAccountProviderParser
    {
        #region IAccountProvider Members

        /// <summary>
        /// This must match the Name in GooglePlayFindAssociatedPlayerSearchCriteria.
        /// </summary>
        public String Name { get { return "GooglePlay"; } }
        public String RecoveryEndpoint { get { return "v1/recovery/googleplay"; } }

        AccountAccessInfo IAccountProvider.CreateAccountAccessInfo() { return CreateRecoveryOptions(); }

        /// <summary>
        /// Creates a new account access info specific to this account provider.
        /// </summary>
        /// <returns>A new account access info with the appropriate properties.</returns>
        public GooglePlayAccountAccessInfo CreateRecoveryOptions()
        {
            return new GooglePlayAccountAccessInfo(this);
        }

        #endregion

        #region IAccountProviderParser Members

        /// <summary>
        /// Parses additional account information into an existing AccountInfo object.
        /// </summary>
        /// <param name="json">The json object containing account information.</param>
        /// <returns>The updated AccountInfo object.</returns>
        public AccountInfo ParseAccountInfo(JsonSerializer jsonSerializer, JToken json)
        {
            Guard.Argument.IsNotNull(json, nameof(json));
            // Each call returns a new object filled only from the given JSON.
            GooglePlayAccountInfo accountInfo = new GooglePlayAccountInfo(this);
            json.PopulateObject(jsonSerializer, accountInfo);
            return accountInfo;
        }

        public AccountAccessInfo ParseAccountAccessInfo(JsonSerializer jsonSerializer, JToken json)
        {
            Guard.Argument.IsNotNull(json, nameof(json));
            // Fields absent from the JSON stay null.
            GooglePlayAccountAccessInfo accountAccessInfo = new GooglePlayAccountAccessInfo(this);
            json.PopulateObject(jsonSerializer, accountAccessInfo);
            return accountAccessInfo;
        }

        #endregion
    }
}
