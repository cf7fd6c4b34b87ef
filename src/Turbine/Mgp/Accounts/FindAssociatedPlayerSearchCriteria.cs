using Newtonsoft.Json.Linq;
using System;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Base class of provider-specific search criteria for associated player search.
    /// </summary>
    public abstract class FindAssociatedPlayerSearchCriteria
    {
        /// <summary>
        /// Gets the name of the authentication provider associated with these search criteria.
        /// </summary>
        /// <value>The name of the authentication provider associated with these search criteria.</value>
        public abstract String Name { get; }

        /// <summary>
        /// Each provider serializes only its own identifiers; its Name is what tells the
        /// identifiers apart.
        /// </summary>
        protected internal abstract JToken ToJson();
    }
}
