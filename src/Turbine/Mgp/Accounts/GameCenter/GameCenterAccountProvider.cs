using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.GameCenter;
using Turbine.Json;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Turbine.Mgp.Accounts.GameCenter
{

    /// <summary>
    /// Provides GameCenter account recovery services.
    /// </summary>
    public class GameCenterAccountProvider : IAccountProvider, IAccountProviderParser
    {
        #region IAccountProvider Members

        /// <summary>
        /// This must match the Name in GameCenterFindAssociatedPlayerSearchCriteria.
        /// </summary>
        public String Name { get { return "GameCenter"; } }
        public String RecoveryEndpoint { get { return "v1/recovery/gamecenter"; } }

        AccountAccessInfo IAccountProvider.CreateAccountAccessInfo() { return CreateRecoveryOptions(); }

        /// <summary>
        /// Creates a new account access info specific to this account provider.
        /// </summary>
        /// <returns>A new account access info with the appropriate properties.</returns>
        public GameCenterAccountAccessInfo CreateRecoveryOptions()
        {
            return new GameCenterAccountAccessInfo(this);
        }

        #endregion

        #region IAccountProviderParser Members

        /// <summary>
        /// Parses additional account information into an existing AccountInfo object.
        /// </summary>
        /// <param name="json">The json object containing Game Center account information.</param>
        /// <returns>The updated AccountInfo object.</returns>
        public AccountInfo ParseAccountInfo(JsonSerializer jsonSerializer, JToken json)
        {
            Guard.Argument.IsNotNull(json, nameof(json));
            // Each call returns a new object, and keys absent from the JSON leave UserId null.
            GameCenterAccountInfo accountInfo = new GameCenterAccountInfo(this);
            json.PopulateObject(jsonSerializer, accountInfo);
            return accountInfo;
        }

        public AccountAccessInfo ParseAccountAccessInfo(JsonSerializer jsonSerializer, JToken json)
        {
            Guard.Argument.IsNotNull(json, nameof(json));
            // Fields absent from the JSON keep their defaults, so Timestamp becomes 0.
            GameCenterAccountAccessInfo accountAccessInfo = new GameCenterAccountAccessInfo(this);
            json.PopulateObject(jsonSerializer, accountAccessInfo);
            return accountAccessInfo;
        }

        #endregion
    }
}
