using System.Collections.Generic;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Represents an outgoing "Find Associated Accounts" request.
    /// </summary>
    public class FindAssociatedPlayersRequest
    {
        /// <summary>
        /// Gets the collection of search criteria to use in the authentication request. If multiple search criteria are added
        /// to this collection, any player associated to at least one of them will be matched.
        /// </summary>
        /// <value>The collection of search criteria to use in the authentication request.</value>
        public IList<FindAssociatedPlayerSearchCriteria> SearchCriteria { get; }

        /// <summary>
        /// Starts empty and is never replaced, so callers add criteria to this list instead of
        /// assigning a new one.
        /// </summary>
        public FindAssociatedPlayersRequest()
        {
            SearchCriteria = new List<FindAssociatedPlayerSearchCriteria>();
        }
    }
}
