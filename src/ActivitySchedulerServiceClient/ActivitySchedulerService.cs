/*
 * Fetches the player's activity calendar from the activity-scheduler REST service and passes the
 * returned activities to event subscribers. GetCalendarDeferred first asks the account service for
 * a session token. It then issues a GET on the token's player id, with the store platform as a
 * query parameter. The chain is wrapped in the shared common-error handler, and ActivitiesUpdated
 * is raised from the wrapped result.
 */
using GameShared;
using GameShared.Map;
using Newtonsoft.Json;
using OfferServiceClient;
using System;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using Turbine.Threading.Deferrable;

namespace ActivitySchedulerServiceClient
{
	public class ActivitySchedulerService
	{
		public const string ServiceId = "activity-scheduler";

		public ActivitySchedulerService(IAccountService accountService, IRestClient restClient)
		{
			AccountService = accountService;
			RestClient = restClient;
		}

		public event EventHandler<ActivitiesUpdatedEventArgs> ActivitiesUpdated;

		protected IAccountService AccountService { get; private set; }

		/// <summary>
		/// Gets the RESTFul client.
		/// </summary>
		/// <value>The RESTFul client.</value>
		protected IRestClient RestClient { get; private set; }

		#region Service Methods

		protected Turbine.Threading.Deferrable.IPromise<ISessionToken> GetSessionTokenDeferred()
		{
			return AccountService.GetSessionTokenDeferred();
		}

		/// <summary>
		/// Gets the calendar.
		/// </summary>
		/// <returns>A promise to retrieve the calendar</returns>
		public Turbine.Threading.Deferrable.IPromise<Response.GetCalendarResponse> GetCalendarDeferred(OfferService.KnownStorePlatform storePlatform)
		{
			// The REST call is built inside the token continuation because it needs both the
			// token's player id and its raw token for authorization.
			var result = ServiceClients.ServiceClientsCommonError.CatchCommonErrorsDefault(GetSessionTokenDeferred()
			.ThenWaitFor<Turbine.Mgp.Accounts.ISessionToken, Response.GetCalendarResponse>(sessionToken =>
			{
				Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

				var queryParameters = new Turbine.WebUtils.QueryParameterCollection();
				queryParameters["platform"] = storePlatform.ToString();

				return RestClient.GetDeferred<Response.GetCalendarResponse>(ActivitySchedulerService.ServiceId, string.Format("v1/calendar/{0}", sessionToken.PlayerId), queryParameters, sessionToken.RawToken);
			}));

			// The event hook hangs off the wrapped promise, and that same promise is returned, so
			// callers and subscribers get the same response.
			result.Then(response =>
			{
				// Copying the delegate to a local before the null check avoids a race if the last
				// handler unsubscribes between the check and the call.
				var evt = ActivitiesUpdated;
				if (evt != null)
				{
					evt(this, new ActivitiesUpdatedEventArgs() { Activities = response.ScheduledActivities });
				}
			});

			return result;
		}

		#endregion Service Methods
	}
}
