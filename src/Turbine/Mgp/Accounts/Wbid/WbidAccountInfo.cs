using Newtonsoft.Json;
using System;
using Turbine.Mgp.Accounts.Wbid;

namespace Turbine.Mgp.Accounts.Wbid
{
    /// <summary>
    /// Represents a Wbid Account recovery information.
    /// </summary>
    public class WbidAccountInfo : AccountInfo
    {
        /// <summary>
        /// Gets the AMS account id associated with the account.
        /// </summary>
        /// <value>The AMS account id.</value>
        [JsonProperty("user_id")]
        public String AmsAccountId { get; private set; }

        /// <summary>
        /// Gets the token assoaciated with the account.
        /// </summary>
        /// <value>The token.</value>
        [JsonProperty("token")]
        public String Token { get; private set; }

        /// <summary>
        /// Gets the expiration time associated with the account.
        /// </summary>
        /// <value>The expiration time.</value>
        [JsonProperty("expiration_time")]
        public DateTime? Expiration { get; private set; }

        internal WbidAccountInfo(WbidAccountProvider wbidAccountProvider) : base(wbidAccountProvider) { }

        public override String ToString()
        {
            // The output includes the raw token, so any log that prints this object contains the
            // credential.
            return String.Format("WBID Account Info:\r\n  AMS Account Id: {0}\r\n  Token: {1},\r\n  ExpirationTime: {2}", AmsAccountId, Token, Expiration);
        }
    }
}
