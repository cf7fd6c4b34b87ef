using Newtonsoft.Json.Linq;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Represents the processing unit of account data
    /// </summary>
    public interface IAccountDataProcessor
    {
        /// <summary>
        /// Called when account data is received by the channel
        /// </summary>
        /// <param name="sessionToken">The session token used to authenticate the service calls to receive the account data</param>
        /// <param name="data">The account data as a json object</param>
        void OnAccountDataReceived(ISessionToken sessionToken, JToken data);
    }
}
