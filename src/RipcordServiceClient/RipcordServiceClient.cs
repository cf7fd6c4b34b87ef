/*
 * Fetches the player's ripcord overrides, a map from long keys to boolean flags. A failure of the
 * token step or the GET is caught and replaced by a new response object. In that fallback the
 * overrides dictionary is never assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using GameShared;
namespace RipcordServiceClient
{
	public class RipcordService
	{
		public const string ServiceId = "ripcord";
		
		protected ILogger Log {get; private set;}
		protected IAccountService AccountService {get; private set;}
		protected IRestClient RestClient {get; private set;}
		
		public RipcordService (ILogManager logManager, IAccountService accountService, IRestClient restClient)
		{
			Log = logManager.GetLogger<RipcordService> ();
			AccountService = accountService;
			RestClient = restClient;		
		}
		
		
		protected IPromise<ISessionToken> GetSessionTokenDeferred ()
		{
			return AccountService.GetSessionTokenDeferred ();
		}

		public IPromise<RipcordOverrideCollectionResponse> GetRipcordOverridesDeferred ()
		{
			return
								GetSessionTokenDeferred ()
										.ThenWaitFor (
											delegate (ISessionToken sessionToken) {
												Guard.Argument.IsNotNull (sessionToken, "sessionToken");				
												return RestClient.GetDeferred<RipcordOverrideCollectionResponse> (ServiceId, string.Format ("v1/overrides/{0}", sessionToken.PlayerId), null, sessionToken.RawToken);
											})
										.Catch(
											(ex) => {
												// This object never assigns ripcords, so readers get
												// null through IRipcordCollection rather than an
												// empty dictionary.
												return new RipcordOverrideCollectionResponse();
											});
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class RipcordOverrideCollectionResponse : IRipcordCollection
	{
		[JsonProperty("overrides")]
		Dictionary<long, bool> IRipcordCollection.ripcords {
			get;
			set;
		}
	}
}
