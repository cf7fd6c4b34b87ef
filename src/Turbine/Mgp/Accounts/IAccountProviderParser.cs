using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Handles the parsing of additional sevice-specific Account information.
    /// </summary>
    public interface IAccountProviderParser
    {
        /// <summary>
        /// Parses additional account information into an existing AccountInfo object.
        /// </summary>
        /// <param name="json">The json object containing account information.</param>
        /// <returns>The updated AccountInfo object.</returns>
        AccountInfo ParseAccountInfo(JsonSerializer jsonSerializer, JToken json);
        /// <summary>
        /// Parses account access information into an AccountAccessInfo object.
        /// </summary>
        /// <param name="json">The json object containing account access information.</param>
        /// <returns>The AccountAccessInfo object.</returns>
        AccountAccessInfo ParseAccountAccessInfo(JsonSerializer jsonSerializer, JToken json);
    }
}
