using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;
using Turbine.Mgp.Accounts.Wbid;

namespace Turbine.Mgp.Accounts.Wbid
{
    /// <summary>
    /// Contains extension methods for the <see cref="FindAssociatedPlayersRequest"/> class.
    /// </summary>
    public static class FindAssociatedPlayersRequestExtensions
    {
        /// <summary>
        /// Gets the WBID search criteria for the request. If the request does not contain any Wbid search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to use when searching for search criteria objects.</param>
        public static WbidFindAssociatedPlayerSearchCriteria GetWbidSearchCriteria(this FindAssociatedPlayersRequest request)
        {
            // Throws on a null request before the criteria list is searched.
            Guard.Argument.IsNotNull(request, nameof(request));
            // Reuses the first WBID criteria object, so each request holds only one of them.
            WbidFindAssociatedPlayerSearchCriteria searchCriteria = request.SearchCriteria.OfType<WbidFindAssociatedPlayerSearchCriteria>().FirstOrDefault();
            if (searchCriteria == null)
            {
                searchCriteria = new WbidFindAssociatedPlayerSearchCriteria();
                // Adding the criteria changes the request, so calling the getter alone leaves an
                // empty WBID entry behind.
                request.SearchCriteria.Add(searchCriteria);
            }
            return searchCriteria;
        }

        /// <summary>
        /// Adds a Wbid account to use when searching for associated players. If there is not yet a Wbid search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to add the value to.</param>
        /// <param name="amsAccountId">The id of the ams account to add the search criteria.</param>
        public static void FindAmsAccount(this FindAssociatedPlayersRequest request, Guid amsAccountId)
        {
            // Duplicate ids are not filtered out, so adding the same id twice sends it twice.
            GetWbidSearchCriteria(request).AmsAccountIds.Add(amsAccountId);
        }

        /// <summary>
        /// Adds a collection of AMS account Ids to use when searching for associated players. If there is not yet a WBID search criteria object,
        /// a new one will be created.
        /// </summary>
        /// <param name="request">The request to add the values to.</param>
        /// <param name="amsAccountIds">The amsAccountIds to add the search criteria.</param>
        public static void FindAmsAccount(this FindAssociatedPlayersRequest request, IEnumerable<Guid> amsAccountIds)
        {
            // A null sequence is passed straight to AddRange, and what happens then depends on
            // that method.
            GetWbidSearchCriteria(request).AmsAccountIds.AddRange(amsAccountIds);
        }
    }
}
