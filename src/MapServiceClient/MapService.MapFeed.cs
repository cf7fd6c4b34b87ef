/*
 * Subscribes to and unsubscribes from a map feed under the current player's owner path. Both calls
 * fetch a session token, put its player id into the same subscription endpoint and send the raw
 * token. Subscribe sends a PUT with a MapFeedSubscriptionRequest body; unsubscribe sends a DELETE
 * with the command id and categories in the query string. Failures share one mapping from HTTP
 * problem error codes to GameException<MapFeedSubscribeStatus>. Both promises are made typeless,
 * so callers only learn of completion or failure.
 */
using GameShared;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using System;
using System.Linq;
using ServiceClients;
using Turbine;

namespace MapServiceClient
{
    public partial class MapService
    {
        private const string MapFeedSubscribeEndpoint = "v1/owner/{0}/subscription";

        /// <summary>
        /// Subscribes to a map feed
        /// </summary>
        public IPromise SubscribeToMapFeedDeferred(Guid commandID, System.Collections.Generic.List<string> categories, GameShared.Map.MapRect location)
        {
            return AccountService
                .GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    // A null token throws here, before its player id is read.
                    Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                    string endpoint = string.Format(MapFeedSubscribeEndpoint, sessionToken.PlayerId);

                    MapFeedSubscriptionRequest requestData = new MapFeedSubscriptionRequest(commandID, categories, location);
                    QueryParameterCollection queryParams = new QueryParameterCollection();

                    return RestClient.PutDeferred(ServiceId, endpoint, requestData, queryParams, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault()
                .Catch((Exception ex) =>
                {
                    HandleSubscribeToFeedError(ex as HttpProblemException);
                    throw ex;
                })
                .ToTypeless();
        }

        /// <summary>
        /// Unsubscribes from a map feed.
        /// </summary>
        public IPromise UnsubscribeFromMapFeedDeferred(Guid commandID, System.Collections.Generic.List<string> categories)
        {
            return AccountService
                .GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                    string endpoint = string.Format(MapFeedSubscribeEndpoint, sessionToken.PlayerId);

                    QueryParameterCollection queryParams = new QueryParameterCollection();
                    queryParams.Add("command_id", commandID.ToString());
                    // Categories are joined with commas, so a list of "a" and "b" becomes a,b. An
                    // empty list sends an empty value, and a null list throws when ToArray is
                    // called.
                    queryParams.Add("categories", string.Join(",", categories.ToArray()));

                    return RestClient.DeleteDeferred(ServiceId, endpoint, null, queryParams, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault()
                .Catch((Exception ex) =>
                {
                    HandleUnsubscribeFromFeedError(ex as HttpProblemException);
                    throw ex;
                })
                .ToTypeless();
        }

        private void HandleUnsubscribeFromFeedError(HttpProblemException ex)
        {
            // Unsubscribe failures use exactly the subscribe mapping, so both report
            // MapFeedSubscribeStatus values.
            HandleSubscribeToFeedError(ex);
        }

        private void HandleSubscribeToFeedError(HttpProblemException ex)
        {
            if (ex == null)
            {
                return;
            }

            switch (ex.HttpProblem.ErrorCode)
            {
                case "ERROR_OWNER_MAP_NOT_FOUND":
                    throw new GameShared.GameException<MapFeedSubscribeStatus>(MapFeedSubscribeStatus.NotFound, ex);
                // The owner slot in the path is filled with the player id, so either code is
                // reported as the same InvalidOwnerID status.
                case "ERROR_INVALID_OWNER_ID":
                case "ERROR_INVALID_PLAYER_ID":
                    throw new GameShared.GameException<MapFeedSubscribeStatus>(MapFeedSubscribeStatus.InvalidOwnerID, ex);
                default:
                    // Unrecognised codes still throw as Unhandled, so an HTTP problem never
                    // reaches the caller's rethrow.
                    throw new GameShared.GameException<MapFeedSubscribeStatus>(MapFeedSubscribeStatus.Unhandled, ex);
            }
        }

        public enum MapFeedSubscribeStatus
        {
            Unhandled,
            ClientError,
            ServerError,
            NotFound, // Map not found for player
            InvalidOwnerID, // Invalid player id
        }
    }
}
