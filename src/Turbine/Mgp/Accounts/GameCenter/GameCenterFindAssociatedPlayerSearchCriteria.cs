using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Turbine.Mgp.Accounts.GameCenter;

namespace Turbine.Mgp.Accounts.GameCenter
{
    /// <summary>
    /// Encapsulates GameCenter associated account search criteria.
    /// </summary>
    public class GameCenterFindAssociatedPlayerSearchCriteria : FindAssociatedPlayerSearchCriteria
    {
        /// <summary>
        /// Gets the name of the authentication provider associated with these search criteria.
        /// </summary>
        /// <value>The name of the authentication provider.</value>
        public override String Name { get { return "GameCenter"; } }

        /// <summary>
        /// Gets a list of the GameCenter player ids to use when searching for associated players.
        /// </summary>
        /// <value>The collection of GameCenter player Ids.</value>
        public IList<String> PlayerIds { get; }

        public GameCenterFindAssociatedPlayerSearchCriteria()
        {
            PlayerIds = new List<String>();
        }

        protected internal override JToken ToJson()
        {
            // Serialized as a JSON array of player id strings.
            return new JArray(PlayerIds);
        }
    }
}
