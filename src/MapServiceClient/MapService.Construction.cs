/*
 * Holds the dependencies that every MapService endpoint partial uses: the REST client, the account
 * service for session tokens, and the logger. It also defines the status enums for map home and
 * search failures.
 */
using Turbine.Logging;
using Turbine.ComponentModel;
using Turbine.WebUtils;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;
using Turbine.Mgp.Accounts;
using GameShared;
using Turbine;
using Newtonsoft.Json;

namespace MapServiceClient
{
    public partial class MapService : IMapService
    {
        protected IRestClient RestClient { get; private set; }
        protected ILogger Log { get; private set; }
        protected IAccountService AccountService { get; private set; }
        public ITaskScheduler TaskScheduler { get; set; }

        public MapService(ILogManager logManager, IAccountService accountService, IUnityTaskScheduler scheduler, IRestClient restClient)
        {
            // The guards run before any assignment, so a null argument throws before the service
            // holds any dependency.
            Guard.Argument.IsNotNull(restClient, "restClient", "IRestClient");
            Guard.Argument.IsNotNull(accountService, "accountService", "IAccountService");
            Guard.Argument.IsNotNull(scheduler, "scheduler", "IUnityTaskScheduler");

            this.Log = logManager.GetLogger<MapService>();
            this.AccountService = accountService;
            this.TaskScheduler = scheduler;
            this.RestClient = restClient;
        }

        /// <summary>
        /// HandleGetMapHomeError produces NotFound, PermissionDenied and Unhandled from these
        /// values.
        /// </summary>
        public enum GetMapHomeStatus
        {
            Unhandled,
            ClientError,
            ServerError,
            NotFound,
            PermissionDenied,
            Other,
        }

        /// <summary>
        /// HandleSearchMapError produces InvalidMap, InvalidSearchData and Unhandled from these
        /// values.
        /// </summary>
        public enum SearchMapStatus
        {
            Unhandled,
            InvalidSearchData,
            InvalidMap,
            ServerError,
        }
    }
}
