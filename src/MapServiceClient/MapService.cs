/*
 * Searches a map by rectangle. The rectangle's bounds become x, y, h and w query values alongside
 * metadata=1, the map id given by the caller fills the path, and the GET is sent with a session
 * token. HTTP problems are sorted first by status code and then, for Forbidden, by error code into
 * GameException<SearchMapStatus>.
 */
using System;
using Turbine.Logging;
using Turbine.ComponentModel;
using Turbine.WebUtils;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;
using Turbine.Mgp.Accounts;
using GameShared;
using Turbine;
using System.Net;
using Newtonsoft.Json;
using GameShared.Map;
using ServiceClients;

namespace MapServiceClient
{
    public partial class MapService
    {
        /// <summary>
        /// Service id passed with every endpoint call in the MapService partials.
        /// </summary>
        public const string ServiceId = "map";
        private const string SearchMapEndpoint = "/v1/map/{0}/node";

        public IPromise<SearchMapResponse> SearchMapDeferred(long mapId, MapRect requestData)
        {
            // The query is built from requestData at call time, before the token arrives, so later
            // changes to the rectangle do not affect this request.
            QueryParameterCollection queryParams = new QueryParameterCollection();
            // Convert.ToInt32 throws OverflowException for values outside the int range. For a
            // fractional value it rounds to the nearest integer with halves going to even, so 2.5
            // gives 2 and 3.5 gives 4.
            queryParams.Add("x", Convert.ToInt32(requestData.X).ToString());
            queryParams.Add("y", Convert.ToInt32(requestData.Y).ToString());
            queryParams.Add("h", Convert.ToInt32(requestData.Height).ToString());
            queryParams.Add("w", Convert.ToInt32(requestData.Width).ToString());
            queryParams.Add("metadata", "1");

            string endpoint = string.Format(SearchMapEndpoint, mapId);

            return AccountService
                    .GetSessionTokenDeferred()
                    .ThenWaitFor((sessionToken) =>
                    {
                        return RestClient.GetDeferred<SearchMapResponse>(ServiceId, endpoint, queryParams, sessionToken.RawToken, null);
                    })
                    .CatchCommonErrorsDefault()
                    .Catch((Exception ex) =>
                    {
                        HandleSearchMapError(ex as HttpProblemException);
                        throw ex;
                    });
        }

        private void HandleSearchMapError(HttpProblemException ex)
        {
            if (ex == null)
            {
                return;
            }

            // Only Forbidden responses are inspected by error code; every other status, including
            // server errors, becomes Unhandled.
            switch (ex.HttpProblem.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    {
                        switch (ex.HttpProblem.ErrorCode)
                        {
                            case "ERROR_INVALID_MAP":
                                throw new GameShared.GameException<SearchMapStatus>(SearchMapStatus.InvalidMap, ex);
                            case "ERROR_INVALID_SEARCH_DATA":
                                throw new GameShared.GameException<SearchMapStatus>(SearchMapStatus.InvalidSearchData, ex);
                            default:
                                throw new GameShared.GameException<SearchMapStatus>(SearchMapStatus.InvalidSearchData, ex);
                        }
                    }
                default:
                    throw new GameShared.GameException<SearchMapStatus>(SearchMapStatus.Unhandled, ex);
            }
        }
    }
}
