/*
 * Fetches a player's stamina from the "stamina" REST service. GetDeferred waits for the account
 * session token, then issues a GET for that token's player with the raw token attached, and the
 * reply is deserialized into StaminaResponse.
 */
using System;
using GameShared;
using Newtonsoft.Json;
using ServiceClients;
using static Turbine.Guard;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;

namespace StaminaServiceClient
{
	public class StaminaService
	{
		public const string ServiceId = "stamina";
		protected ILogger Log { get; private set; }
		protected IAccountService AccountService { get; private set; }
		protected IRestClient RestClient { get; private set; }
		
		public StaminaService(ILogManager logManager, IAccountService accountService, IRestClient restClient)
		{
			Log = logManager.GetLogger<StaminaService>();
			AccountService = accountService;
			RestClient = restClient;
		}

        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return AccountService.GetSessionTokenDeferred();
        }
		
		public IPromise<StaminaResponse> GetDeferred()
		{
			return GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
			{
				Argument.IsNotNull(sessionToken, "sessionToken");

				// The token's PlayerId picks the resource path and its RawToken travels with the
				// call, so nothing is sent until the token promise completes.
				return this.RestClient.GetDeferred<StaminaResponse>(ServiceId, string.Format("v1/player/{0}", sessionToken.PlayerId), null, sessionToken.RawToken);
			}).CatchCommonErrorsDefault();
		}
	}

    [JsonObject(MemberSerialization.OptIn)]
    public class StaminaResponse
    {
        [JsonProperty("stamina")]
        public int Stamina { get; set; }

        [JsonProperty("next_regen_time")]
        public DateTime NextRegenTime { get; set; }

        public override string ToString()
        {
            // DefaultValueHandling.Ignore drops members equal to their defaults, so Stamina 0
            // prints with no stamina key; with both members at default the output is just {}.
            return JsonConvert.SerializeObject(this,  new JsonSerializerSettings() { Formatting = Formatting.Indented, DefaultValueHandling = DefaultValueHandling.Ignore});
        }
    }
}
