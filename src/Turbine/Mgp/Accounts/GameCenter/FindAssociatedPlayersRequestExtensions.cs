using System;
using System.Linq;
using System.Collections.Generic;
using Turbine.Collections;
using Turbine.Mgp.Accounts.GameCenter;

namespace Turbine.Mgp.Accounts.GameCenter
{
    /// <summary>
    /// Contains extension methods for the <see cref="FindAssociatedPlayersRequest"/> class.
    /// </summary>
    public static class FindAssociatedPlayersRequestExtensions
    {
        /// <summary>
        /// Gets the GameCenter search criteria for the request. If the request does not contain any GameCenter search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to use when searching for search criteria objects.</param>
        public static GameCenterFindAssociatedPlayerSearchCriteria GetGameCenterSearchCriteria(this FindAssociatedPlayersRequest request)
        {
            // Throws on a null request before the criteria list is searched.
            Guard.Argument.IsNotNull(request, nameof(request));
            // Reuses the first GameCenter criteria object so that ids are gathered in one place.
            GameCenterFindAssociatedPlayerSearchCriteria searchCriteria = request.SearchCriteria.OfType<GameCenterFindAssociatedPlayerSearchCriteria>().FirstOrDefault();
            if (searchCriteria == null)
            {
                searchCriteria = new GameCenterFindAssociatedPlayerSearchCriteria();
                // The getter adds a criteria object to the request even when no id is added
                // afterwards.
                request.SearchCriteria.Add(searchCriteria);
            }
            return searchCriteria;
        }

        /// <summary>
        /// Adds a GameCenter player id to use when searching for associated players. If there is not yet a GameCenter search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to add the value to.</param>
        /// <param name="playerId">The user id to use when searching for associated players.</param>
        public static void FindGameCenterPlayer(this FindAssociatedPlayersRequest request, String playerId)
        {
            // Duplicate ids are not filtered out.
            GetGameCenterSearchCriteria(request).PlayerIds.Add(playerId);
        }

        /// <summary>
        /// Adds a collection of users ids to use when searching for associated players. If there is not yet a GameCenter search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to add the values to.</param>
        /// <param name="playerIds">The GameCenter user ids to add the search criteria.</param>
        public static void FindGameCenterPlayers(this FindAssociatedPlayersRequest request, IEnumerable<String> playerIds)
        {
            GetGameCenterSearchCriteria(request).PlayerIds.AddRange(playerIds);
        }
    }
}
