using System;
using Newtonsoft.Json;

using Turbine.Mgp.Accounts.Anonymous;

namespace Turbine.Mgp.Accounts.Anonymous
{
    /// <summary>
    /// Represents sets of information used to maintain accounts.
    /// </summary>
    /// <remarks>
    /// Usually each property is null, unless explicitly passed to the account service.
    /// </remarks>
    public class AnonymousAccountAccessInfo : AccountAccessInfo
    {
        /// <summary>
        /// The property is named PlayerId, but the field is serialized under "player_id".
        /// </summary>
        [JsonProperty("player_id")]
        private String anonymousPlayerId;

        /// <summary>
        /// Gets or sets the anonymous player id.
        /// </summary>
        /// <value>The anonymous player id.</value>
        public String PlayerId
        {
            get { return anonymousPlayerId; }
            set { SetProperty(ref anonymousPlayerId, value); }
        }

        internal AnonymousAccountAccessInfo(AnonymousAccountProvider authenticationProvider) : base(authenticationProvider) { }
    }
}
