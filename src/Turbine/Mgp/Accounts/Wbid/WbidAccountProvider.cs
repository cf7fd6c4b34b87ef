using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.Wbid;
using Turbine.Json;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Turbine.Mgp.Accounts.Wbid
{

    /// <summary>
    /// Provides Wbid account recovery services.
    /// </summary>
    public class WbidAccountProvider : IAccountProvider, IAccountProviderParser
    {
        #region IAccountProvider Members

        /// <summary>
        /// This must match the Name in WbidFindAssociatedPlayerSearchCriteria.
        /// </summary>
        public String Name { get { return "WBID"; } }
        public String RecoveryEndpoint { get { return "v1/recovery/wbid"; } }

        /// <summary>
        /// Explicit implementation, so the interface method returns the typed access info as its
        /// base type.
        /// </summary>
        AccountAccessInfo IAccountProvider.CreateAccountAccessInfo() { return CreateRecoveryOptions(); }

        /// <summary>
        /// Creates a new account access info specific to this account provider.
        /// </summary>
        /// <returns>A new account access info with the appropriate properties.</returns>
        public WbidAccountAccessInfo CreateRecoveryOptions()
        {
            return new WbidAccountAccessInfo(this);
        }

        #endregion

        #region IAccountProviderParser Members

        /// <summary>
        /// Parses additional account information into an existing AccountInfo object.
        /// </summary>
        /// <param name="jsonSerializer">The JsonSerializer to use when handlign date and time values.</param>
        /// <param name="json">The json object containing Wbid account information.</param>
        /// <returns>The updated AccountInfo object.</returns>
        public AccountInfo ParseAccountInfo(JsonSerializer jsonSerializer, JToken json)
        {
            Guard.Argument.IsNotNull(json, nameof(json));
            // A new object is created on every call, so fields absent from the JSON keep their
            // default values.
            WbidAccountInfo accountInfo = new WbidAccountInfo(this);
            // PopulateObject fills the private setters through their JsonProperty attributes.
            json.PopulateObject(jsonSerializer, accountInfo);
            return accountInfo;
        }

        public AccountAccessInfo ParseAccountAccessInfo(JsonSerializer jsonSerializer, JToken json)
        {
            Guard.Argument.IsNotNull(json, nameof(json));
            WbidAccountAccessInfo accountAccessInfo = new WbidAccountAccessInfo(this);
            json.PopulateObject(jsonSerializer, accountAccessInfo);
            return accountAccessInfo;
        }

        #endregion
    }
}
