using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;
using Turbine.Mgp.Accounts.GooglePlay;

namespace Turbine.Mgp.Accounts.GooglePlay
{
    /// <summary>
    /// Contains extension methods for the <see cref="FindAssociatedPlayersRequest"/> class.
    /// </summary>
    public static class FindAssociatedPlayersRequestExtensions
    {
        /// <summary>
        /// Gets the Google Play search criteria for the request. If the request does not contain any Google Play search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to use when searching for search criteria objects.</param>
        public static GooglePlayFindAssociatedPlayerSearchCriteria GetGooglePlaySearchCriteria(this FindAssociatedPlayersRequest request)
        {
            // Throws on a null request before the criteria list is searched.
            Guard.Argument.IsNotNull(request, nameof(request));
            // Reuses the existing Google Play criteria object, so at most one of them is added.
            GooglePlayFindAssociatedPlayerSearchCriteria searchCriteria =
                request.SearchCriteria.OfType<GooglePlayFindAssociatedPlayerSearchCriteria>().FirstOrDefault();

            if (searchCriteria == null)
            {
                searchCriteria = new GooglePlayFindAssociatedPlayerSearchCriteria();
                // Even a plain lookup adds an empty criteria object to the request.
                request.SearchCriteria.Add(searchCriteria);
            }

            return searchCriteria;
        }

        /// <summary>
        /// Adds a Google Play token to use when searching for associated players. If there is not yet a Google Play search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to add the value to.</param>
        /// <param name="token">The token to use when searching for associated players.</param>
        public static void FindGooglePlayPlayer(this FindAssociatedPlayersRequest request, string token)
        {
            // Duplicate tokens are not filtered out.
            request.GetGooglePlaySearchCriteria().Tokens.Add(token);
        }

        /// <summary>
        /// Adds a collection of tokens to use when searching for associated players. If there is not yet a Google Play search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to add the values to.</param>
        /// <param name="tokens">The tokens to add the search criteria.</param>
        public static void FindGooglePlayPlayers(this FindAssociatedPlayersRequest request, IEnumerable<string> tokens)
        {
            request.GetGooglePlaySearchCriteria().Tokens.AddRange(tokens);
        }
    }
}
