using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Turbine.Mgp.Accounts.Facebook;

namespace Turbine.Mgp.Accounts.Facebook
{
    /// <summary>
    /// Encapsulates Facebook associated account search criteria.
    /// </summary>
    public class FacebookFindAssociatedPlayerSearchCriteria : FindAssociatedPlayerSearchCriteria
    {
        /// <summary>
        /// Gets the name of the authentication provider associated with these search criteria.
        /// </summary>
        /// <value>The name of the authentication provider.</value>
        public override String Name { get { return "Facebook"; } }

        /// <summary>
        /// Gets a list of the facebook user ids to use when searching for associated players.
        /// </summary>
        /// <value>The collection of facebook user Ids.</value>
        public IList<String> UserIds { get; }

        public FacebookFindAssociatedPlayerSearchCriteria()
        {
            UserIds = new List<String>();
        }

        protected internal override JToken ToJson()
        {
            // Serialized as a JSON array of user id strings.
            return new JArray(UserIds);
        }
    }
}
