using Turbine;
using Turbine.Logging;
using static Turbine.Guard;
using Turbine.WebUtils;
using Turbine.Mgp.Accounts;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using System;
using System.Linq;
using ServiceClients;
using ServiceClients.PlayerInfo.Response;
using Newtonsoft.Json;

namespace PushNotificationServiceClient
{
    /// <summary>
    /// Registers the signed-in player's device with the "push" service. The player ID in the path
    /// always comes from the session token, never from a caller.
    /// </summary>
    public class PushNotificationService
    {

        public const string ServiceId = "push";

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The log.</value>
        protected ILogger Log { get; private set; }
                
        /// <summary>
        /// Gets the account service.
        /// </summary>
        /// <value>The account service.</value>
        protected Turbine.Mgp.Accounts.IAccountService AccountService { get; private set; }

        /// <summary>
        /// Gets the rest client.
        /// </summary>
        /// <value>The rest client.</value>
        protected IRestClient RestClient { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PushNotificationService"/> class.
        /// </summary>
        public PushNotificationService(Turbine.Logging.ILogManager logManager, IAccountService accountService, IRestClient restClient)
        {
            Log = logManager.GetLogger<PushNotificationService>();                        
            AccountService = accountService;            
            RestClient = restClient;

        }
        
        /// <summary>
        /// Gets the session token deferred.
        /// </summary>
        /// <returns>The session token deferred.</returns>
        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            // Each call asks the account service again, so every request carries the token that is
            // current at that moment.
            return AccountService.GetSessionTokenDeferred();
        }

        /// <summary>
        /// Posts a "register device" request for push notifications
        /// </summary>
        /// <returns>The register device deferred.</returns>
        /// <param name="deviceID">Current Device Id used by your push notification backend</param>
        /// <param name="token">Device Token from Apple or GooglePlay you received after requesting for push notifications to be active</param>
        /// <param name="tokenType">APNS or GCM</param>
        public IPromise<IRestResponse> PostRegisterDeviceDeferred(string deviceID, string token, string tokenType)
        {
            // The argument checks run inside the continuation, so a null deviceID or token ends up
            // as a rejected promise and not as an exception thrown by this method.
            return AccountService.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");
                    Argument.IsNotNull(deviceID, "deviceID");
                    // tokenType is not checked and can be sent as null.
                    Argument.IsNotNull(token, "token");

                    var request = new RegisterDeviceRequest(deviceID, token, tokenType);

                    // The posted body is the RegisterDeviceRequest serialized with opt-in
                    // properties. Null stands for the empty query collection, and the raw token
                    // authorises the call.
                    return RestClient.PostDeferred(ServiceId, $"v1/player/{sessionToken.PlayerId}/device", request, null, sessionToken.RawToken);
                }).CatchCommonErrorsDefault();

        }
    }
    [JsonObject(MemberSerialization.OptIn)]
    public class RegisterDeviceRequest
    {
        /// <summary>
        /// Gets the raw token id which was given by you push notification backend from Apple, Amazon or GCM
        /// </summary>
        /// <value>A token</value>
        [JsonProperty("token")]
        public string Token { get; private set; }

        /// <summary>
        /// Gets the device id.
        /// </summary>
        /// <value>The device identifier under iOS or GCM.</value>
        [JsonProperty("device_id")]
        public string DeviceID { get; private set; }

        /// <summary>
        /// Gets the type of the token.
        /// </summary>
        /// <value>The type of the token.</value>
        [JsonProperty("token_type")]
        public string TokenType { get; private set; }

        /// <summary>
        /// Gets the transaction identifier.
        /// </summary>
        /// <value>The transaction identifier.</value>
        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterDeviceRequest"/> class.
        /// </summary>
        /// <param name="deviceID">Device Id used by the push notification backend</param>
        /// <param name="token">Token id</param>
        /// <param name="tokenType">Token type : apns or gcm</param>
        public RegisterDeviceRequest(string deviceID, string token, string tokenType)
        {
            DeviceID = deviceID;
            Token = token;
            TokenType = tokenType;
            // Every new request gets its own transaction ID. A retry that builds a new request is
            // therefore a different transaction, while one that reuses the same request keeps its
            // ID.
            TransactionID = Guid.NewGuid();

        }

    }
}
