using System;
using Newtonsoft.Json;

namespace Turbine.Mgp.Accounts.GooglePlay
{
    /// <summary>
    /// Represents sets of information used to maintain accounts.
    /// </summary>
    /// <remarks>
    /// Usually each property is null, unless explicitly passed to the account service.
    /// </remarks>
    public class GooglePlayAccountAccessInfo : AccountAccessInfo
    {
        /// <summary>
        /// The private field maps to the wire key "token", and Json.NET writes it without going
        /// through SetProperty.
        /// </summary>
        [JsonProperty("token")]
        private String token;

        /// <summary>
        /// Gets or sets the token used to authenticate with Google Play.
        /// </summary>
        /// <value>The token used to authenticate with Google Play.</value>
        public String Token
        {
            get { return token; }
            set { SetProperty(ref token, value); }
        }

        /// <summary>
        /// Only GooglePlayAccountProvider can create this object.
        /// </summary>
        internal GooglePlayAccountAccessInfo(GooglePlayAccountProvider authenticationProvider) : base(authenticationProvider) { }
    }
}
