/*
 * Loads the current player's map home. The session token supplies both the player id that is
 * formatted into the path and the raw token for the GET. Unlike the other calls, the error
 * handlers are attached to the REST promise inside the continuation, so only failures of the GET
 * itself reach HandleGetMapHomeError, which turns HTTP problem error codes into
 * GameException<GetMapHomeStatus>. MapHome is the JSON node model; each setter goes through
 * SetProperty so listeners are notified, and nodeDef also drives two derived type properties.
 */
using System;
using Turbine.Logging;
using Turbine.ComponentModel;
using Turbine.WebUtils;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;
using Turbine.Mgp.Accounts;
using GameShared;
using Turbine;
using Newtonsoft.Json;
using GameShared.Map;
using ServiceClients;

namespace MapServiceClient
{
    public partial class MapService
    {
        private const string GetMapEndpoint = "v1/home/{0}";
            
        public IPromise<GetMapHomeResponse> GetMapHomeDeferred()
        {
            return AccountService
                .GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    // The path is per player and is taken from the session token rather than from
                    // a parameter.
                    string endpoint = string.Format(GetMapEndpoint, sessionToken.PlayerId);

                    return RestClient.GetDeferred<GetMapHomeResponse>(ServiceId, endpoint, null, sessionToken.RawToken, null)
                            .CatchCommonErrorsDefault()
                            .Catch((Exception ex) =>
                            {
                                // Non-HTTP exceptions make the handler return, so they are
                                // rethrown as they are; HTTP problems are always replaced by a
                                // GameException thrown inside the handler.
                                HandleGetMapHomeError(ex as HttpProblemException);
                                throw ex;
                            });
                });
        }

        private void HandleGetMapHomeError(HttpProblemException exc)
        {
            if (exc == null)
                return;

            // Any error code other than the two listed still throws, as Unhandled, so a non-null
            // problem never falls through to the rethrow.
            switch (exc.HttpProblem.ErrorCode)
            {
                case "ERROR_OWNER_MAP_NOT_FOUND":
                    throw new GameShared.GameException<GetMapHomeStatus>(GetMapHomeStatus.NotFound, exc);
                case "ERROR_PERMISSION_DENIED":
                    throw new GameShared.GameException<GetMapHomeStatus>(GetMapHomeStatus.PermissionDenied, exc);
                default:
                    throw new GameShared.GameException<GetMapHomeStatus>(GetMapHomeStatus.Unhandled, exc);
            }
        }
    }

    public class MapHome : NotificationObject
    {
        long _nodeId;
        [JsonProperty("node_id")]
        public long nodeId
        {
            get { return _nodeId; }
            set { SetProperty(ref _nodeId, value, "nodeId"); }
        }

        string _nodeDef;
        [JsonProperty("node_def")]
        public string nodeDef
        {
            get { return _nodeDef; }
            set
            {
                // TypeIDNum and TypeID are computed from _nodeDef, so their change notifications
                // are raised only when SetProperty reports that the stored value changed.
                if (SetProperty(ref _nodeDef, value, "nodeDef"))
                {
                    RaisePropertyChanged("TypeIDNum", "TypeID");
                }
            }
        }

        /// <summary>
        /// Helper to get the master NodeType for this map node
        /// </summary>
        public long TypeIDNum
        {
            get
            {
                // long.TryParse leaves id at 0 when _nodeDef is null or not a whole number. For
                // example "1234" yields 1234 and "abc" yields 0, so a failed parse cannot be told
                // apart from a real 0.
                long id = 0;
                long.TryParse(_nodeDef, out id);
                return id;
            }
        }

        /// <summary>
        /// Helper to get the DataID for this map node
        /// </summary>
        public GameShared.DataID TypeID
        {
            // Looked up on every read through the current DataIDService, so the result follows the
            // latest nodeDef and whatever that service currently returns.
            get { return DataIDService.Current.GetDataIDByID(TypeIDNum); }
        }

        Guid _ownerId;
        [JsonProperty("owner_id")]
        public Guid ownerId
        {
            get { return _ownerId; }
            set { SetProperty(ref _ownerId, value, "ownerId"); }
        }

        public int _level;
        [JsonProperty("level")]
        public int level
        {
            get { return _level; }
            set { SetProperty(ref _level, value, "level"); }
        }

        /// <summary>
        /// The location is read and written through MapRectIntegerJsonConverter rather than the
        /// default MapRect serialization.
        /// </summary>
        MapRect _location;
        [JsonProperty("location")]
        [JsonConverter(typeof(MapRectIntegerJsonConverter))]
        public MapRect location
        {
            get { return _location; }
            set { SetProperty(ref _location, value, "location"); }
        }

        int currentDefense;
        [JsonProperty("quantity")]
        public int CurrentDefense
        {
            get
            {
                return currentDefense;
            }
            
            set
            {
                SetProperty(ref currentDefense, value, "quantity");
            }
        }

        int maxDefense;
        [JsonProperty("maximum")]
        public int MaxDefense
        {
            get
            {
                return maxDefense;
            }

            set
            {
                SetProperty(ref maxDefense, value, "maximum");
            }
        }

        DateTime quantityUpdatedTime;
        [JsonProperty("quantity_updated")]
        public DateTime QuantityUpdatedTime
        {
            get
            {
                return quantityUpdatedTime;
            }

            set
            {
                SetProperty(ref quantityUpdatedTime, value, "QuantityUpdatedTime");
            }
        }

        double changeRate;
        [JsonProperty("change_rate")]
        public double ChangeRate
        {
            get
            {
                return changeRate;
            }

            set
            {
                SetProperty(ref changeRate, value, "ChangeRate");
            }
        }

        DateTime changeRateStart;
        [JsonProperty("change_rate_start")]
        public System.DateTime ChangeRateStart
        {
            get
            {
                return changeRateStart;
            }

            set
            {
                SetProperty(ref changeRateStart, value, "ChangeRateStart");
            }
        }
    }
}
