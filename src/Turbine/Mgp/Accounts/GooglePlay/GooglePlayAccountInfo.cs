using Newtonsoft.Json;
using System;
using Turbine.Mgp.Accounts.GooglePlay;

namespace Turbine.Mgp.Accounts.GooglePlay
{
    /// <summary>
    /// Represents a GooglePlay Account recovery information.
    /// </summary>
    public class GooglePlayAccountInfo : AccountInfo
    {

        /// <summary>
        /// Gets the token associated with the account.
        /// </summary>
        /// <value>The token.</value>
        [JsonProperty("token")]
        public String Token { get; private set; }

        internal GooglePlayAccountInfo(GooglePlayAccountProvider googlePlayAccountProvider) : base(googlePlayAccountProvider) { }

        public override string ToString()
        {
            // The output includes the raw token.
            return string.Format("Google Play Account Info:\r\n  Token: {0}", Token);
        }
    }
}
