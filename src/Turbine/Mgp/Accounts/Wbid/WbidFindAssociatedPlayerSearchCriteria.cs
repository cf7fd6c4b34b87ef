using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Turbine.Mgp.Accounts.Wbid;

namespace Turbine.Mgp.Accounts.Wbid
{
    /// <summary>
    /// Encapsulates Wbid associated account search criteria.
    /// </summary>
    public class WbidFindAssociatedPlayerSearchCriteria : FindAssociatedPlayerSearchCriteria
    {
        /// <summary>
        /// Gets the name of the authentication provider associated with these search criteria.
        /// </summary>
        /// <value>The name of the authentication provider.</value>
        public override String Name { get { return "WBID"; } }

        /// <summary>
        /// Gets a list of the AMS account Ids to use when searching for associated players.
        /// </summary>
        public IList<Guid> AmsAccountIds { get; }

        public WbidFindAssociatedPlayerSearchCriteria()
        {
            AmsAccountIds = new List<Guid>();
        }

        protected internal override JToken ToJson()
        {
            // Sends only the ids, serialized as a JSON array of GUIDs.
            return new JArray(AmsAccountIds);
        }
    }
}
