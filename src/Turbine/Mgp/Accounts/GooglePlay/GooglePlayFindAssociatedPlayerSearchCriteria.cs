using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Turbine.Mgp.Accounts.GooglePlay;

namespace Turbine.Mgp.Accounts.GooglePlay
{
    /// <summary>
    /// Encapsulates Google Play associated account search criteria.
    /// </summary>
    public class GooglePlayFindAssociatedPlayerSearchCriteria : FindAssociatedPlayerSearchCriteria
    {
        /// <summary>
        /// Gets the name of the authentication provider associated with these search criteria.
        /// </summary>
        /// <value>The name of the authentication provider.</value>
        public override String Name { get { return "GooglePlay"; } }

        /// <summary>
        /// Gets a list of the tokens to use when searching for associated players.
        /// </summary>
        /// <value>The collection of tokens.</value>
        public IList<String> Tokens { get; }

        public GooglePlayFindAssociatedPlayerSearchCriteria()
        {
            Tokens = new List<string>();
        }

        protected internal override JToken ToJson()
        {
            // Serialized as a JSON array of token strings.
            return new JArray(Tokens);
        }
    }
}
