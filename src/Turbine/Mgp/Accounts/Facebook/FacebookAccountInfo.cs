using Newtonsoft.Json;
using System;

namespace Turbine.Mgp.Accounts.Facebook
{
    /// <summary>
    /// Represents a Facebook Account recovery information.
    /// </summary>
    public class FacebookAccountInfo : AccountInfo
    {
        /// <summary>
        /// Gets the UserId assoaciated with the account.
        /// </summary>
        /// <value>The UserId.</value>
        [JsonProperty("user_id")]
        public String UserId { get; private set; }

        /// <summary>
        /// Gets the access token associated with the account.
        /// </summary>
        /// <value>The access token.</value>
        [JsonProperty("access_token")]
        public String AccessToken { get; private set; }

        /// <summary>
        /// Gets the expiration time associated with the account.
        /// </summary>
        /// <value>The expiration time.</value>
        [JsonProperty("expiration")]
        public DateTime? Expiration { get; private set; }

        internal FacebookAccountInfo(FacebookAccountProvider facebookAccountProvider) : base(facebookAccountProvider) { }

        public override String ToString()
        {
            // The output includes the access token.
            return String.Format("Facebook Account Info:\r\n  UserId: {0}\r\n  AccessToken: {1}\r\n  Expiration: {2}", UserId, AccessToken, Expiration);
        }
    }
}
