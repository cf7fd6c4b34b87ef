using System;
using Newtonsoft.Json;

namespace Turbine.Mgp.Accounts.Wbid
{
    /// <summary>
    /// Represents sets of information used to maintain accounts.
    /// </summary>
    /// <remarks>
    /// Usually each property is null, unless explicitly passed to the account service.
    /// </remarks>
    public class WbidAccountAccessInfo : AccountAccessInfo
    {
        /// <summary>
        /// These names are the wire keys; renaming them changes the JSON that is sent and read.
        /// </summary>
        private const String AmsAccountIdProperty = "ams_account_id";
        private const String TokenProperty = "token";

        /// <summary>
        /// The attributes sit on private fields, so Json.NET fills them directly, and SetProperty
        /// is skipped during deserialization.
        /// </summary>
        [JsonProperty(AmsAccountIdProperty)]
        private String amsAccountId;
        [JsonProperty(TokenProperty)]
        private String token;

        /// <summary>
        /// Gets or sets the AMS account id.
        /// </summary>
        /// <value>The AMS account id.</value>
        public String AmsAccountId
        {
            get { return amsAccountId; }
            set { SetProperty(ref amsAccountId, value); }
        }

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>The token.</value>
        public String Token
        {
            get { return token; }
            set { SetProperty(ref token, value); }
        }

        /// <summary>
        /// Internal, so only WbidAccountProvider creates these objects and binds each one to its
        /// provider.
        /// </summary>
        internal WbidAccountAccessInfo(WbidAccountProvider authenticationProvider) : base(authenticationProvider) { }
    }
}
