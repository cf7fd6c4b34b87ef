using System;
using GameShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.Logging;
using Turbine.Mgp.Accounts;

namespace GameClient
{
    /// <summary>
    /// Takes the data the login sends with the session token and puts the inventory it carries
    /// into the inventory cache, so the game starts without asking for it again.
    /// </summary>
    public class LoginDataProvider : IAccountDataProcessor
    {
        private ILogger Log { get; set; }

        public LoginDataProvider(ILogManager logManager)
        {
            Log = logManager.GetLogger<LoginDataProvider>();
        }

        public void OnAccountDataReceived(ISessionToken sessionToken, JToken data)
        {
            try
            {
                // The inventory cache is looked up here, not injected: it needs the account service,
                // which is the one calling.
                JsonSerializer serializer = ServiceProvider.Current.GetService<JsonSerializer>() ?? JsonSerializer.CreateDefault();
                LoginDataResponse loginData = data.ToObject<LoginDataResponse>(serializer);
                if (loginData == null || loginData.InventoryResult == null)
                {
                    Log.Trace("Login data for {0} carries no inventory.", sessionToken.PlayerId);
                    return;
                }

                InventoryCache.UpdateInventoryCache(loginData.InventoryResult, InventoryUpdateType.Full);
            }
            catch (Exception exc)
            {
                Log.Error("Failed to read the login data: {0}", exc);
            }
        }
    }
}
