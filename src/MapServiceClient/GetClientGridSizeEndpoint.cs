/*
 * Fetches the client grid size from the map service. A session token is requested first, and the
 * GET is then sent with its raw token. Failures go through the shared common-error step before
 * HandleGetClientGridSizeError turns HTTP problem responses into a GameException.
 * ClientGridSizeResponse receives the JSON: its private short properties write x/y and
 * max_width/max_height straight into the two MapCoord fields that Size and Max expose.
 */
using System;
using Turbine.ComponentModel;
using Turbine.WebUtils;
using Turbine.Threading.Deferrable;
using GameShared;
using Newtonsoft.Json;
using GameShared.Map;
using ServiceClients;

namespace MapServiceClient
{
    public partial class MapService
    {
        private const string GetClientGridSizeEndpoint = "v1/static/clientgridsize";

        public enum GetClientGridSizeStatus
        {
            Unhandled,
            ServerError,
        }

        /// <summary>
        /// Requests the client grid size
        /// </summary>
        public IPromise<ClientGridSizeResponse> GetClientGridSizeDeferred()
        {
            // No query parameters are sent; the empty collection is built once and captured by the
            // continuation.
            QueryParameterCollection queryParams = new QueryParameterCollection();

            return AccountService
                    .GetSessionTokenDeferred()
                    .ThenWaitFor((sessionToken) =>
                    {
                        return RestClient.GetDeferred<ClientGridSizeResponse>(ServiceId, GetClientGridSizeEndpoint, queryParams, sessionToken.RawToken);
                    })
                    .CatchCommonErrorsDefault()
                    .Catch((Exception ex) =>
                    {
                        // For anything that is not an HttpProblemException the handler returns, so
                        // the original exception is rethrown here; HTTP problems are replaced by
                        // the handler's own throw and never reach this rethrow.
                        HandleGetClientGridSizeError(ex as HttpProblemException);
                        throw ex;
                    });
        }

        private void HandleGetClientGridSizeError(HttpProblemException ex)
        {
            if (ex == null)
            {
                return;
            }

            var error = ex.HttpProblem.ErrorCode;
            // Every HTTP problem maps to Unhandled whatever its error code, and null is passed
            // where the other handlers pass the original exception.
            throw new GameShared.GameException<GetClientGridSizeStatus>(GetClientGridSizeStatus.Unhandled, null);
        }
    }

    /// <summary>
    /// Serializable response 
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ClientGridSizeResponse
    {
        [JsonProperty("x")]
        private short X { get { return (short)size.x; } set { size.x = value; } }

        [JsonProperty("y")]
        private short Y { get { return (short)size.y; } set { size.y = value; } }

        MapCoord size = new MapCoord();
        public MapCoord Size
        {
            get { return size; }
        }

        [JsonProperty("max_width")]
        private short MaxWidth { get { return (short)max.x; } set { max.x = value; } }

        [JsonProperty("max_height")]
        private short MaxHeight { get { return (short)max.y; } set { max.y = value; } }

        MapCoord max = new MapCoord();
        public MapCoord Max
        {
            get { return max; }
        }
    }
}
