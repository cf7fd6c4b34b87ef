using System;
using System.Linq;
using System.Collections.Generic;
using Turbine.Collections;
using Turbine.Mgp.Accounts.Facebook;

namespace Turbine.Mgp.Accounts.Facebook
{
    /// <summary>
    /// Contains extension methods for the <see cref="FindAssociatedPlayersRequest"/> class.
    /// </summary>
    public static class FindAssociatedPlayersRequestExtensions
    {
        /// <summary>
        /// Gets the facebook search criteria for the request. If the request does not contain any facebook search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to use when searching for search criteria objects.</param>
        public static FacebookFindAssociatedPlayerSearchCriteria GetFacebookSearchCriteria(this FindAssociatedPlayersRequest request)
        {
            // Throws on a null request before the criteria list is searched.
            Guard.Argument.IsNotNull(request, nameof(request));
            // Reuses the first Facebook criteria object, so each request holds at most one of
            // them.
            FacebookFindAssociatedPlayerSearchCriteria searchCriteria = request.SearchCriteria.OfType<FacebookFindAssociatedPlayerSearchCriteria>().FirstOrDefault();
            if (searchCriteria == null)
            {
                searchCriteria = new FacebookFindAssociatedPlayerSearchCriteria();
                // The getter changes the request by adding an empty criteria object.
                request.SearchCriteria.Add(searchCriteria);
            }
            return searchCriteria;
        }

        /// <summary>
        /// Adds a Facebook user id to use when searching for associated players. If there is not yet a Facebook search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to add the value to.</param>
        /// <param name="facebookUserId">The facebook user id to use when searching for associated players.</param>
        public static void FindFacebookUser(this FindAssociatedPlayersRequest request, String facebookUserId)
        {
            // Duplicate user ids are not filtered out.
            GetFacebookSearchCriteria(request).UserIds.Add(facebookUserId);
        }

        /// <summary>
        /// Adds a collection of users ids to use when searching for associated players. If there is not yet a facebook search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to add the values to.</param>
        /// <param name="facebookUserIds">The Facebook user ids to add the search criteria.</param>
        public static void FindFacebookUsers(this FindAssociatedPlayersRequest request, IEnumerable<String> facebookUserIds)
        {
            GetFacebookSearchCriteria(request).UserIds.AddRange(facebookUserIds);
        }
    }
}
