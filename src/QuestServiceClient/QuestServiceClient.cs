/*
 * Wraps the quest REST endpoints for the signed-in player. Every public call first waits for a
 * session token from the account service. It then sends a request whose path includes the token's
 * player ID and which passes the raw token as its credential. The list call and the claim call
 * both prune, in place, any quest whose ID is absent from the static-data QuestTable, so callers
 * see only quests that have local definitions. Request classes build their own paths, and because
 * serialization is opt-in, only members marked JsonProperty end up in a JSON body.
 */
using System;
using Newtonsoft.Json;
using Turbine;
using static Turbine.Guard;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using GameShared;
using System.Collections.Generic;
using ServiceClients;

namespace QuestServiceClient
{
	public class QuestService
	{
		/// <summary>
		/// Passed as the service argument of every RestClient call made by this class.
		/// </summary>
		public const string ServiceId = "quest";
		
		protected ILogger Log {get; private set;}
		protected IAccountService AccountService {get; private set;}
		protected IRestClient RestClient {get; private set;}
		
		public QuestService (ILogManager logManager, IAccountService accountService, IRestClient restClient)
		{
			Log = logManager.GetLogger<QuestService> ();
			AccountService = accountService;
			RestClient = restClient;		
		}
		
		
		/// <summary>
		/// Each public method starts its chain here, so a token exists before any request object or
		/// path is built.
		/// </summary>
		protected IPromise<ISessionToken> GetSessionTokenDeferred ()
		{
			return AccountService.GetSessionTokenDeferred ();
		}

        /// <summary>
        /// Fetches all of the player's quests. The GET is issued only once the token resolves, and
        /// its response is filtered against static data before the caller receives it.
        /// </summary>
        public IPromise<QuestCollectionResponse> GetQuestsDeferred ()
        {
            return GetSessionTokenDeferred ()
                    .ThenWaitFor (
                        delegate (ISessionToken sessionToken) {
                            Argument.IsNotNull (sessionToken, "sessionToken");

                            return RestClient.GetDeferred<QuestCollectionResponse> (ServiceId, string.Format ("v1/quests/{0}", sessionToken.PlayerId), null, sessionToken.RawToken)
                                        .Then(
                                            (QuestCollectionResponse questCollectionResponse) => {
                                                // The table is fetched once per response, not once
                                                // per quest.
                                                var questStaticDataTable = StaticDataProvider.Get<QuestTable>();
                                                // Walks backwards so that RemoveAt never shifts an
                                                // entry not yet visited. With three quests, removing
                                                // index 2 leaves indices 1 and 0 in place. An empty
                                                // list skips the loop entirely.
                                                for(int i = questCollectionResponse.quests.Count - 1; i > - 1; i--)
                                                {
                                                    if(!questStaticDataTable.Contains(questCollectionResponse.quests[i].QuestDID.ID))
                                                    {
                                                        questCollectionResponse.quests.RemoveAt(i);
                                                    }
                                                }
                                                return questCollectionResponse;
                                            });
                            }).CatchCommonErrorsDefault();
        }

        /// <summary>
        /// Claims one quest, and the path comes from the request object. Sent as the body,
        /// ClaimQuestRequest serializes to an empty JSON object, because none of its members carry
        /// JsonProperty under opt-in serialization.
        /// </summary>
        public IPromise<QuestClaimResponse> ClaimQuestDeferred (DataID questDID)
        {
            return GetSessionTokenDeferred ()
                .ThenWaitFor (
                    delegate (ISessionToken sessionToken) {
                        Argument.IsNotNull (sessionToken, "sessionToken");

                        var claimRequest = new ClaimQuestRequest(sessionToken.PlayerId, questDID);
                        return RestClient.PostDeferred<QuestClaimResponse> (ServiceId, claimRequest.Path, claimRequest, null, sessionToken.RawToken)
                                    .Then(
                                        (QuestClaimResponse questClaimResponse) => {
                                            // Applies the same static-data pruning as
                                            // GetQuestsDeferred, this time to the claim response's
                                            // Quests list. Rewards passes through untouched.
                                            var questStaticDataTable = StaticDataProvider.Get<QuestTable>();
                                            for(int i = questClaimResponse.Quests.Count - 1; i > - 1; i--)
                                            {
                                                if(!questStaticDataTable.Contains(questClaimResponse.Quests[i].QuestDID.ID))
                                                {
                                                    questClaimResponse.Quests.RemoveAt(i);
                                                }
                                            }
                                            return questClaimResponse;
                                        });
                    }).CatchCommonErrorsDefault();
		}

        /// <summary>
        /// Reads the details of one quest. The response is returned as received, with no
        /// static-data filter, and this chain adds no CatchCommonErrorsDefault step.
        /// </summary>
        public IPromise<QuestDetailsResponse> GetQuestDetailsDeferred (DataID questDID)
        {
            return GetSessionTokenDeferred()
                    .ThenWaitFor(
                        (sessionToken) => {
                            Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                            var questDetailsRequest = new QuestDetailsRequest(sessionToken.PlayerId, questDID);
                            return RestClient.GetDeferred<QuestDetailsResponse>(ServiceId, questDetailsRequest.Path, null, sessionToken.RawToken);
                        });
        }

        /// <summary>
        /// Reports progress on a quest. The int value widens to the request's long Current, which
        /// is the only field in the JSON body.
        /// </summary>
        public IPromise<QuestResponseObject> IDidItDeferred (DataID questDID, int value)
        {
            return GetSessionTokenDeferred()
                .ThenWaitFor(
                    (sessionToken) => {
                        Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                        var ididitrequest = new IDidItRequest(sessionToken.PlayerId, questDID, value);
                        return RestClient.PutDeferred<QuestResponseObject>(ServiceId, ididitrequest.Path, ididitrequest, null, sessionToken.RawToken);
                    }).CatchCommonErrorsDefault();
        }
	}
	
	/// <summary>
	/// Identifies the quest to claim through the path alone, since PlayerID and QuestDID are not
	/// serialized.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ClaimQuestRequest
	{
		public Guid PlayerID {get;protected set;}
		public DataID QuestDID {get;protected set;}
		public ClaimQuestRequest(Guid playerID, DataID questDID)
		{
			PlayerID = playerID;
			QuestDID = questDID;
		}
		
		public string Path{
			get{
				// Uses the quest's numeric ID, so player P and quest ID 42 give
				// v1/quests/P/claim/42.
				return string.Format("v1/quests/{0}/claim/{1}",PlayerID,QuestDID.ID);
			}
		}
	}

    /// <summary>
    ///  Used for updating the outstanding quests that have an "i did it" option (e.g. "train 100 troops")
    /// </summary>
	[JsonObject(MemberSerialization.OptIn)]
    public class IDidItRequest
    {
        public Guid PlayerID { get; protected set; }
        public DataID QuestDID { get; protected set; }

        /// <summary>
        /// The current progress to update the current game quest to.
        /// </summary>
        [JsonProperty("current")]
        public long Current { get; protected set; }

        public IDidItRequest (Guid playerID, DataID questDID, long value)
        {
            PlayerID = playerID;
            QuestDID = questDID;
            Current = value;
        }

        public string Path
        {
            get
            {
                // This is the PUT target for progress: the quest ID goes in the path and Current
                // goes in the body.
                return string.Format("v1/quests/{0}/ididit/{1}", PlayerID, QuestDID.ID);
            }
        }
    }
	
	[JsonObject(MemberSerialization.OptIn)]
    public class QuestClaimResponse
    {
        [JsonProperty("version")]
        public int Version {
            get;
            set;
        }

        /// <summary>
        /// Pre-filled, so a response without a quests key leaves an empty list and the pruning loop
        /// runs zero times.
        /// </summary>
        [JsonProperty("quests")]
        public List<QuestResponseObject> Quests = new List<QuestResponseObject> ();

        /// <summary>
        /// Starts as an empty reward object, so a response that lacks rewards still yields a
        /// non-null value.
        /// </summary>
        [JsonProperty("rewards")]
        public QuestRewardObject Rewards {
            get;
            set;
        } = new QuestRewardObject();
    }

	[JsonObject(MemberSerialization.OptIn)]
    public class QuestCollectionResponse
    {
        [JsonProperty("version")]
        public int Version {
            get;
            set;
        }

        /// <summary>
        /// This lower-case field is the list the quest-list filter loop reads, and it has the same
        /// empty default as QuestClaimResponse.Quests.
        /// </summary>
        [JsonProperty("quests")]
		public List<QuestResponseObject> quests = new List<QuestResponseObject>();
    }
}
