using System;
using Newtonsoft.Json;

namespace Turbine.Mgp.Accounts.Facebook
{
    /// <summary>
    /// Represents sets of information used to maintain accounts.
    /// </summary>
    /// <remarks>
    /// Usually each property is null, unless explicitly passed to the account service.
    /// </remarks>
    public class FacebookAccountAccessInfo : AccountAccessInfo
    {
        /// <summary>
        /// The wire keys here are "user_id" and "access_token".
        /// </summary>
        [JsonProperty("user_id")]
        private String userId;
        [JsonProperty("access_token")]
        private String accessToken;

        /// <summary>
        /// Gets or sets the Facebook account UserId.
        /// </summary>
        /// <value>The facebook account UserId.</value>
        public String UserId
        {
            get { return userId; }
            set { SetProperty(ref userId, value); }
        }
        /// <summary>
        /// Gets or sets the Facebook account access token.
        /// </summary>
        /// <value>The Facebook account access token.</value>
        public String AccessToken
        {
            get { return accessToken; }
            set { SetProperty(ref accessToken, value); }
        }

        /// <summary>
        /// Only FacebookAccountProvider can create this object.
        /// </summary>
        internal FacebookAccountAccessInfo(FacebookAccountProvider authenticationProvider) : base(authenticationProvider) { }
    }
}
