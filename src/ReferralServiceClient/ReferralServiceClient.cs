/*
 * Asks the referral service to create invite codes for the signed-in player. Create checks the
 * invite ripcord and waits for a session token. It then builds the path from the player ID and
 * posts with no body. The response lists each code together with its use count.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using ServiceClients;
using GameShared;
using Turbine;

namespace ReferralServiceClient
{
    public class ReferralService
    {
        public const string ServiceId = "referral";

        private const string ripcordCreateCode = "ripcord_InviteFriend";

        private IAccountService accountService;
        private IRestClient restClient;
        private ILogger log;

        public ReferralService( ILogManager logManager, IAccountService accountService, IRestClient restClient )
        {
            log = logManager.GetLogger<ReferralService>();
            this.accountService = accountService;
            this.restClient = restClient;
        }

        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return accountService.GetSessionTokenDeferred();
        }

        public IPromise<CreateCodeResponse> Create()
        {
            // Runs synchronously when Create is called, before any token is requested.
            RipcordModel.Current.EnforceRipcord(ripcordCreateCode);
            return GetSessionTokenDeferred()
                .ThenWaitFor(
                (sessionToken) =>
                {
                    Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                    var request = new CreateCodeRequest(sessionToken.PlayerId);
                    // The body argument is null, because the player is identified by the path
                    // alone.
                    return restClient.PostDeferred<CreateCodeResponse>(ServiceId, request.Path, null, null, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault();
        }
    }

    public class CreateCodeRequest
    {
        private Guid PlayerID;

        public CreateCodeRequest(Guid playerId)
        {
            // An empty GUID is rejected with a NullReferenceException. Because this constructor
            // runs inside the token continuation, an empty player ID fails there, after the token
            // has arrived.
            if(playerId == Guid.Empty)
            {
                throw new NullReferenceException("Player ID cannot be null or empty!");
            }
            PlayerID = playerId;
        }

        public string Path {
            get {
                return string.Format("v1/player/{0}/code", PlayerID);
            }
        }
    }

    public class CreateCodeResponse
    {
        [JsonProperty("codes")]
        public List<CodeInfo> Codes { get; set; }
		
		public class CodeInfo
		{
			[JsonProperty("code")]
			public string Code { get; set; }
			
			[JsonProperty("uses")]
			public int Uses { get; set; }
		}
    }
}
