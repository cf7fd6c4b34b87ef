using System;
using Newtonsoft.Json;

namespace Turbine.Mgp.Accounts.GameCenter
{
    /// <summary>
    /// Represents sets of information used to maintain accounts.
    /// </summary>
    /// <remarks>
    /// Usually each property is null, unless explicitly passed to the account service.
    /// </remarks>
    public class GameCenterAccountAccessInfo : AccountAccessInfo
    {
        /// <summary>
        /// Wire keys for a GameCenter identity verification; each one must match the key the server
        /// expects.
        /// </summary>
        [JsonProperty("public_key_url")]
        private String publicKeyUrl;
        [JsonProperty("signature")]
        private String signature;
        [JsonProperty("salt")]
        private String salt;
        /// <summary>
        /// Int64 rather than nullable, so an unset timestamp is sent as 0 and not left out.
        /// </summary>
        [JsonProperty("timestamp")]
        private Int64 timestamp;
        [JsonProperty("player_id")]
        private String playerId;
        [JsonProperty("bundle_id")]
        private String bundleId;

        /// <summary>
        /// Gets or sets the URL of the user public key.
        /// </summary>
        /// <value>The URL of the user public key.</value>
        public String PublicKeyUrl
        {
            get { return publicKeyUrl; }
            set { SetProperty(ref publicKeyUrl, value); }
        }
        /// <summary>
        /// Gets or sets the recovery credentials associated with the verification signature.
        /// </summary>
        /// <value>The recovery credentials associated with the verification signature.</value>
        public String Signature
        {
            get { return signature; }
            set { SetProperty(ref signature, value); }
        }
        /// <summary>
        /// Gets or sets the account salt.
        /// </summary>
        /// <value>The account salt.</value>
        public String Salt
        {
            get { return salt; }
            set { SetProperty(ref salt, value); }
        }
        /// <summary>
        /// Gets or sets the account Timestamp.
        /// </summary>
        /// <value>The account Timestamp.</value>
        public Int64 Timestamp
        {
            get { return timestamp; }
            set { SetProperty(ref timestamp, value); }
        }
        /// <summary>
        /// Gets or sets the account player id.
        /// </summary>
        /// <value>The account player id.</value>
        public String PlayerId
        {
            get { return playerId; }
            set { SetProperty(ref playerId, value); }
        }
        /// <summary>
        /// Gets or sets the account bundle id.
        /// </summary>
        /// <value>The account bundle id.</value>
        public String BundleId
        {
            get { return bundleId; }
            set { SetProperty(ref bundleId, value); }
        }

        /// <summary>
        /// Only GameCenterAccountProvider can create this object.
        /// </summary>
        internal GameCenterAccountAccessInfo(GameCenterAccountProvider authenticationProvider) : base(authenticationProvider) { }
    }
}
