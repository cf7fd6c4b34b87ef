/*
 * Keeps the client's copy of bestowed quests in step with the quest service. Game events schedule
 * a debounced refresh, and each full response is merged into a dictionary of entries keyed by
 * quest id. Quests the server no longer returns are pruned, and the rest are sorted into a display
 * list plus separate recommended and meta slots. Claims run through a priority queue and wait for
 * any pending refresh first; then they apply rewards, show a reward panel, expire inventory bag
 * caches and merge the quest list that came back with the claim. Service results are handled on
 * the Unity task scheduler, and the claimable count is recomputed after each merge.
 */
using GameShared;
using GameShared.Combat;
using QuestServiceClient;
using ServiceClients.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using Turbine.WebUtils;
using UnityEngine;
using QuestObj = GameShared.QuestResponseObject;
using Turbine.Collections;

namespace GameClient
{
    [Service]
    public class QuestModel : NotificationObject, IDisposable, IResyncable
    {
        /// <summary>
        /// Entries in this category never enter the ordered list and are never picked as
        /// recommended; UpdateQuestsFromResponse puts them in CurrentMetaQuest instead.
        /// </summary>
        public static DataID MetaCategoryDID = DataID.GetOrCreate("questCategory_Meta");

        /// <summary>
        /// Holds one entry per quest id. A key being present is what IsBestowed reports. Entries
        /// are added only by GetOrCreateQuestEntry and removed when a full response omits them or a
        /// claim returns NotFound.
        /// </summary>
        private Dictionary<DataID, QuestModelEntry> questEntries = new Dictionary<DataID, QuestModelEntry>();

        /// <summary>
        /// Scratch list reused by UpdateQuestsFromResponse to find ids missing from a response; its
        /// contents mean nothing outside that call.
        /// </summary>
        private List<DataID> currentQuestDIDs = new List<DataID>();

        private Turbine.Threading.Tasks.IUnityTaskScheduler unityTaskScheduler;
        /// <summary>
        /// Claim requests are pushed here with a caller-given priority instead of being sent to the
        /// service directly.
        /// </summary>
        GamePriorityQueue questPromiseQueue = new GamePriorityQueue();

        QuestServiceClient.QuestService questService;
        /// <summary>
        /// Scratch set, cleared on every claim, so that each inventory bag cache is expired once
        /// even when several reward items share a bag.
        /// </summary>
        HashSet<DataID> updatedBags = new HashSet<DataID>();

        Turbine.Logging.ILogger Log { get; set; }

        public static QuestModel Current => ServiceProvider.Current.GetRequiredService<QuestModel>();

        QuestModelEntry currentMetaQuest;
        public QuestModelEntry CurrentMetaQuest { get { return currentMetaQuest; } set { SetProperty(ref currentMetaQuest, value, nameof(CurrentMetaQuest)); } }

        QuestModelEntry currentRecommendedQuest;
        public event Action<QuestModelEntry> RecommendedQuestChanged;
        /// <summary>
        /// The event is raised on every assignment after SetProperty, including assignments of null
        /// when a quest is removed.
        /// </summary>
        public QuestModelEntry CurrentRecommendedQuest { get { return currentRecommendedQuest; } set { SetProperty(ref currentRecommendedQuest, value, nameof(CurrentRecommendedQuest)); if (RecommendedQuestChanged != null) RecommendedQuestChanged(currentRecommendedQuest); } }

        public event Action<QuestModelEntry> QuestCompleted;
        public event Action<QuestModelEntry> QuestBestowed;
        public event Action<QuestModelEntry> QuestFocused;

        NotifyList<QuestModelEntry> orderedQuestList = new NotifyList<QuestModelEntry>();
        public NotifyList<QuestModelEntry> OrderedQuestList { get { return orderedQuestList; } set { SetProperty(ref orderedQuestList, value, nameof(OrderedQuestList)); } }

        int claimableQuestCount;
        public int ClaimableQuestCount { get { return claimableQuestCount; } set { SetProperty(ref claimableQuestCount, value, nameof(ClaimableQuestCount)); } }

        /// <summary>
        /// Together these track the debounced refresh: the coroutine that runs it, and a deferred
        /// that settles once the coroutine's first fetch finishes.
        /// </summary>
        Coroutine activeDelayedRequest;
        Deferred activeDelayedRequestDeferred;

        public QuestModel(QuestService questService, Turbine.Threading.Tasks.IUnityTaskScheduler taskScheduler, ILogManager logManager)
        {
            this.unityTaskScheduler = taskScheduler;
            this.questService = questService;
            Log = logManager.GetLogger<QuestModel>();
        }

        #region Update Methods

        /// <summary>
        /// Recounts from the entries as they are now, before the server refresh that
        /// GetQuestsDelayedDeferred schedules.
        /// </summary>
        public void CraftingClaimed(GameShared.Item craftedItem)
        {
            UpdateClaimableQuestCount();
            GetQuestsDelayedDeferred();
        }

        public void ResearchChanged(ResearchModelEntry researchEntry)
        {
            UpdateClaimableQuestCount();
            GetQuestsDelayedDeferred();
        }

        /// <summary>
        /// Only the recommended quest gets an optimistic local update. A server refresh is
        /// requested only if some quest points at the upgraded building.
        /// </summary>
        public void OnBuildingUpgrade(BuildingModelEntry entry)
        {
            if (CurrentRecommendedQuest != null)
                CurrentRecommendedQuest.UpdateLocalBuildingQuest(entry);

            UpdateClaimableQuestCount();
            RequiresServiceUpdate(entry.BuildingDID);
        }

        public void OnLevelChanged()
        {
            GetQuestsDelayedDeferred();
        }

        /// <summary>
        /// Starting training does nothing; quest progress is updated only when troops are
        /// collected.
        /// </summary>
        public void TroopsTrained(ICombatUnit troopType, int numberTraining, bool collecting = false)
        {
            if (!collecting)
                return;

            if (CurrentRecommendedQuest != null)
                CurrentRecommendedQuest.UpdateLocalTroopTrainingQuest(troopType, numberTraining);

            UpdateClaimableQuestCount();
            GetQuestsDelayedDeferred();
        }

        public void PveCombat(DataID monsterDID)
        {
            GetQuestsDelayedDeferred();
        }

        /// <summary>
        /// A subscriber that throws is logged and does not propagate to the caller.
        /// </summary>
        public void FocusOnQuest(QuestModelEntry modelEntry)
        {
            if (QuestFocused != null)
            {
                try { QuestFocused(modelEntry); }
                catch (Exception e) { Log.Error("Error while invoking QuestFocused event \n{0}", e); }
            }
        }

        #endregion

        #region Local Data Requests

        /// <summary>
        /// Stops at the first matching entry, since one debounced refresh covers every quest aimed
        /// at the target.
        /// </summary>
        void RequiresServiceUpdate(DataID targetDID)
        {
            foreach (var entry in questEntries.Values)
            {
                if (entry.QuestData.GoToTarget == targetDID)
                {
                    // Can't just update the entry because it needs to construct a new QuestModelEntry object if it doesn't already exist
                    GetQuestsDelayedDeferred();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns an existing entry untouched. A new entry is stored before QuestBestowed fires,
        /// so handlers already see it as bestowed, and the event fires once per created entry.
        /// </summary>
        public QuestModelEntry GetOrCreateQuestEntry(DataID questDID)
        {
            if (!questEntries.TryGetValue(questDID, out QuestModelEntry entry))
            {
                entry = new QuestModelEntry(questDID);
                questEntries.Add(questDID, entry);
                
                if (entry.QuestData.GetDetailsOnBestow)
                {
                    entry.GetDetailsDeferred();
                }

                if (QuestBestowed != null)
                {
                    try { QuestBestowed(entry); }
                    catch (Exception e) { Log.Error("Error while invoking QuestBestowed event \n{0}", e); }
                }
            }

            return entry;
        }

        /// <summary>
        /// Treats the response as the full set of bestowed quests. Example: with entries A, B, C
        /// and a response of B, D, D is created, B and D are updated, and A and C are left in
        /// currentQuestDIDs and removed.
        /// </summary>
        public void UpdateQuestsFromResponse(List<QuestObj> questCollection)
        {
            currentQuestDIDs.Clear();
            foreach (var modelEntry in questEntries.Values)
                currentQuestDIDs.Add(modelEntry.QuestDID);


            foreach (QuestObj questObj in questCollection)
            {
                UpdateQuestFromResponse(questObj);
                currentQuestDIDs.Remove(questObj.QuestDID);
            }


            foreach (var questDID in currentQuestDIDs)
            {
                questEntries.Remove(questDID);
                
                // Walks backwards so that RemoveAt does not shift unvisited items past the index.
                for (int i = OrderedQuestList.Count - 1; i >= 0; i--)
                {
                    if (OrderedQuestList[i].QuestDID == questDID)
                        OrderedQuestList.RemoveAt(i);
                }

                if (CurrentRecommendedQuest != null && CurrentRecommendedQuest.QuestDID == questDID)
                    CurrentRecommendedQuest = null;
            }

            // Picks the non-meta entry with the lowest nonzero RecommendedOrder. For orders 0, 3
            // and 1, the entry with 1 wins. Ties keep whichever the dictionary yields first. The
            // winner is taken out of the list because the recommended quest is shown on its own.
            if (CurrentRecommendedQuest == null)
            {
                // Choose a new recommended quest
                QuestModelEntry selected = null;
                foreach (var entry in questEntries.Values)
                {
                    if (MetaCategoryDID == entry.QuestData.Category)
                        continue;

                    if (entry.QuestData.RecommendedOrder == 0)
                        continue;

                    if (selected == null)
                        selected = entry;
                    else if (entry.QuestData.RecommendedOrder < selected.QuestData.RecommendedOrder)
                        selected = entry;
                }

                OrderedQuestList.Remove(selected);

                CurrentRecommendedQuest = selected;
            }

            // Entries in hidden categories are skipped entirely, so they never reach the list or
            // the meta slot.
            foreach (var entry in questEntries.Values)
            {
                if (entry.CategoryData.Hidden)
                    continue;

                // Make sure order of the items is correct (eg after claiming)
                if (OrderedQuestList.Contains(entry))
                {
                    // An entry already listed is moved only if it has become claimable; a
                    // non-claimable listed entry keeps its place.
                    if (entry.IsClaimable)
                    {
                        OrderedQuestList.Remove(entry);
                        OrderedQuestList.Insert(0, entry);
                    }

                    continue;
                }

                if (MetaCategoryDID == entry.QuestData.Category)
                {
                    CurrentMetaQuest = entry;
                    continue;
                }

                if (entry == CurrentRecommendedQuest)
                    continue;

                // Claimable entries go to the front. Any other entry is placed before the first
                // non-claimable item it compares less than, using the entry type's < operator, so
                // it never lands among the claimable block.
                bool inserted = false;

                // Early out for claimable quests
                if (entry.IsClaimable)
                {
                    OrderedQuestList.Insert(0, entry);
                    inserted = true;
                }
                else
                {
                    for (int i = 0; i < OrderedQuestList.Count; ++i)
                    {
                        // We've found the point where we can just insert this entry
                        if (entry < OrderedQuestList[i] && !OrderedQuestList[i].IsClaimable)
                        {
                            inserted = true;
                            OrderedQuestList.Insert(i, entry);
                            break;
                        }
                    }
                }

                // Nothing compared greater, or the list was empty, so the entry goes last.
                if (!inserted)
                {
                    OrderedQuestList.Add(entry);
                }
            }

            // Fallback when no entry had a nonzero RecommendedOrder: the head of the list becomes
            // recommended, which will be a claimable quest if any exist.
            if (CurrentRecommendedQuest == null && OrderedQuestList.Count > 0)
            {
                CurrentRecommendedQuest = OrderedQuestList[0];
                OrderedQuestList.RemoveAt(0);
            }

            UpdateClaimableQuestCount();
        }


        /// <summary>
        /// Merges a single quest without pruning others or reordering the list; IDidItDeferred uses
        /// this with only a recount afterwards.
        /// </summary>
        public void UpdateQuestFromResponse(QuestObj questResponse)
        {
            QuestModelEntry entry = GetOrCreateQuestEntry(questResponse.QuestDID);
            entry.UpdateQuestValues(questResponse);
        }

        #endregion

        #region Request Methods

        // Basic get request. Handles StaticData promise, and sets QuestEntries based on response when
        // returned.
        public IPromise GetQuestsDeferred()
        {
            // Waits for QuestTable static data first, because entries read their QuestData when
            // created. The response is applied on the Unity scheduler, and failures are logged and
            // swallowed by Catch.
            return GameShared.StaticDataProvider. 
                    GetDeferred<QuestTable>().
                    ThenWaitFor(table =>
                        questService.GetQuestsDeferred().
                            Then(unityTaskScheduler, questCollection => {
                                UpdateQuestsFromResponse(questCollection.quests);
                            })
                    ).
                    Catch(exc => {
                        Log.Error("Failed to get quests! \n{0}", exc);
                    });
        }

        /// <summary>
        /// While the current deferred is pending, callers share its promise. Once it has settled,
        /// any coroutine still in its second wait is stopped and a fresh two-fetch cycle starts.
        /// </summary>
        IPromise GetQuestsDelayedDeferred()
        {
            if (activeDelayedRequestDeferred != null && activeDelayedRequestDeferred.Promise.IsPending)
            {
                return activeDelayedRequestDeferred.Promise;
            }

            if (activeDelayedRequest != null)
                MonoBehaviourHost.Instance.StopCoroutine(activeDelayedRequest);

            activeDelayedRequestDeferred = new Deferred();
            activeDelayedRequest = MonoBehaviourHost.Instance.StartCoroutine(GetQuestsDelayedCoroutine(activeDelayedRequestDeferred));

            return activeDelayedRequestDeferred.Promise;
        }

        /// <summary>
        /// Waits 2 seconds, fetches, and settles the deferred as successful whether that fetch
        /// succeeded or not. It then waits 5 more seconds and fetches again, without tracking the
        /// second fetch.
        /// </summary>
        IEnumerator GetQuestsDelayedCoroutine(Deferred deferred = null)
        {
            yield return new WaitForSeconds(2f);

            // Always runs on success and failure alike, so callers waiting on the delayed promise
            // are never left pending by a failed fetch.
            GetQuestsDeferred().Always(exception => {
                if (deferred != null && !deferred.Promise.IsCompleted)
                    deferred.Succeed();
            });

            yield return new WaitForSeconds(5f);

            GetQuestsDeferred();

            activeDelayedRequest = null;
        }

        public IPromise ClaimQuestDeferred(QuestModelEntry entry, int priority, string claimLocation)
        {
            // A claim made while a delayed refresh is pending is chained after it, and the
            // recursive call checks again, so the claim runs against refreshed quest state.
            if (activeDelayedRequestDeferred != null && activeDelayedRequestDeferred.Promise.IsPending)
            {
                return activeDelayedRequestDeferred.Promise
                    .ThenWaitFor(() => ClaimQuestDeferred(entry, priority, claimLocation));
            }

            Deferred questClaimed = new Deferred();

            questPromiseQueue.AddFuncPriorityQueueEntry<QuestResponsePriorityQueueEntry>(() =>
                questService.ClaimQuestDeferred(entry.QuestDID).
                    Then(unityTaskScheduler, questClaim =>
                    {
                        entry.UpdateQuestRewards(questClaim.Rewards);
                        AnalyticEventUtils.ClaimQuest(entry, claimLocation, CurrentRecommendedQuest == entry);


                        // With no custom reward panel, a generic quest notification is queued.
                        // Otherwise the panel type name from PanelConfigTable is parsed into the
                        // PanelType enum and pushed onto the feedback stack.
                        if (entry.CategoryData.RewardPanel == DataID.Invalid)
                        {
                            PanelOptions questCompleteOptions = new PanelOptions();
                            questCompleteOptions.panelType = PanelType.QuestNotification;
                            questCompleteOptions.ModelInitArg = new QuestNotificationModel(entry);

                            PanelViewService.Current.NotificationQueue.EnqueuePanel(questCompleteOptions, FeedbackPriority.RewardMedium);
                        }
                        else
                        {
                            PanelOptions selectedRewardOptions = new PanelOptions();

                            string panelType = StaticDataProvider.Get<PanelConfigTable>().Get((long)entry.CategoryData.RewardPanel).PanelType;
                            selectedRewardOptions.panelType = (PanelType)Enum.Parse(typeof(PanelType), panelType);
                            selectedRewardOptions.ModelInitArg = entry;

                            //Custom reward panel
                            Log.Debug("QuestModel - Opening a special panel {0}", panelType);
                            PanelViewService.Current.FeedbackStack.PushPanel(selectedRewardOptions, FeedbackPriority.RewardLarge, eGameMode.City);
                        }

                        // Each reward item's default bag is collected so that InventoryCache
                        // reloads those bags with the granted items.
                        updatedBags.Clear();
                        if (questClaim.Rewards.Items != null)
                        {
                            ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
                            foreach (ServiceClients.Shared.Item rewardItem in questClaim.Rewards.Items)
                            {
                                updatedBags.Add(itemTable.Get(rewardItem.Def).DefaultBag);
                            }
                        }

                        foreach (DataID bagToUpdate in updatedBags)
                        {
                            ServiceProvider.Current.GetRequiredService<InventoryCache>().ExpireBagCache(bagToUpdate);
                        }

                        // The claim response carries the updated quest list, so it is merged
                        // before QuestCompleted fires and handlers see the post-claim ordering.
                        UpdateQuestsFromResponse(questClaim.Quests);

                        if (QuestCompleted != null)
                        {
                            try { QuestCompleted(entry); }
                            catch (Exception e) { Log.Error("Error while invoking QuestCompleted event \n{0}", e); }
                        }

                        GetQuestsDelayedDeferred();
                    }).
                    Then(() => {
                        questClaimed.Succeed();
                    }).
                    Catch(exc =>
                    {
                        // IsClaiming is reset on every failure. NotFound means the server no
                        // longer knows the quest, so it is dropped from the dictionary, the list
                        // and both slots. Both paths schedule a refresh and fail the returned
                        // promise.
                        entry.IsClaiming = false;
                        if(exc is HttpProblemException && ((HttpProblemException)exc).HttpProblem.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            questEntries.Remove(entry.QuestDID);
                            if (OrderedQuestList.Contains(entry))
                                OrderedQuestList.Remove(entry);
                            if (CurrentRecommendedQuest == entry) 
                                CurrentRecommendedQuest = null;
                            if (CurrentMetaQuest == entry)
                                CurrentMetaQuest = null;
                        }
                        else
                        {
                            Log.Error("Error claiming quest {0}", exc);
                        }

                        GetQuestsDelayedDeferred();

                        Log.Error("Failed to claim quest: {0} \n{1}", entry.QuestDID, exc);
                        questClaimed.Fail(exc);
                    }),
                priority, eGameMode.Invalid);


            return questClaimed.Promise;
        }

        /// <summary>
        /// Reports a progress value for a quest, merges the single returned quest and recounts. The
        /// ordered list is not re-sorted here.
        /// </summary>
        public void IDidItDeferred(DataID questDID, int value)
        {
            questService.IDidItDeferred(questDID, value).
                Then(unityTaskScheduler, questResponse =>
                {
                    UpdateQuestFromResponse(questResponse);

                    UpdateClaimableQuestCount();
                }).
                Catch(exc => {
                    Log.Error("Failed to IDidIt quest! \n{0}", exc);
                });
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Scans every entry, including hidden, meta and recommended ones, and counts only
        /// claimable quests whose category sets IncrementsClaimableCount.
        /// </summary>
        void UpdateClaimableQuestCount()
        {
            int count = 0;
            foreach (var entry in questEntries.Values)
            {
                if (entry.IsClaimable && entry.CategoryData.IncrementsClaimableCount)
                    ++count;
            }

            ClaimableQuestCount = count;
        }

        public bool IsBestowed(DataID questDID)
        {
            if (questEntries.ContainsKey(questDID))
                return true;

            return false;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes each entry but leaves the dictionary holding them.
        /// </summary>
        public void Dispose()
        {
            foreach (var entry in questEntries.Values)
            {
                entry.Dispose();
            }
        }

        #endregion


        #region IResyncable
        public ResyncImportanceType ResyncImportance => ResyncImportanceType.NonCritical;

        /// <summary>
        /// Resync fetches immediately instead of going through the debounced path.
        /// </summary>
        public IPromise Resync(ResyncReason reason)
        {
            return GetQuestsDeferred();
        }
        #endregion

    }
}
