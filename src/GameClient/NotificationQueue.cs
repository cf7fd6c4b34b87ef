/*
 * Turns MessageCenter messages into notification panels and passes them through a priority gate
 * before they reach the base panel queue. Awake subscribes handlers to four message categories.
 * PvE and PvP handlers first wait on a FeedService long-data request, while gather and allegiance
 * handlers act at once. Each handler builds PanelOptions whose ModelInitArg is a notification
 * model made from the event. Every enqueue goes through the overridden EnqueuePanel, which wraps
 * the base enqueue in a FeedbackPriorityQueue entry. PvP combat also expires cached inventory bags
 * when the local player, as a defender, lost troops or loot.
 */
using FeedServiceClient;
using GameShared;
using GameShared.Combat;
using GameShared.Player;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    public class NotificationQueue : PanelViewQueue
    {
        protected override void Awake()
        {
            // Must run first: the base Awake sets up the logger and calls RegisterWithService,
            // which this class overrides so the service registers it as the notification queue.
            base.Awake();
            MessageCenter.Current.PvECombatCategory.OnNewMessageAdded += AddPvEMessage;
            MessageCenter.Current.PvPCombatCategory.OnNewMessageAdded += AddPvPMessage;
            MessageCenter.Current.GatherCategory.OnNewMessageAdded += AddGatherMessage;
            MessageCenter.Current.AllegianceCategory.OnNewMessageAdded += AddAllegianceMessage;
        }

        protected override void RegisterWithService()
        {
            PanelViewService service = ServiceProvider.Current.GetRequiredService<PanelViewService>();
            // Registers as the notification queue instead of the generic panel queue;
            // NotificationView closes its panel by looking this queue up through the service.
            service.RegisterNotificationQueue(this);
        }

        #region MessageCenter interactions

        private void AddPvEMessage(IMessage message)
        {
            FeedService feedService = ServiceProvider.Current.GetRequiredService<FeedService>();
            // The panel is built only after the long feed data for the message has been requested
            // and the deferred has completed.
            feedService.RequestLongDataDeferred(message.FeedEventData).Then(() => {
                PvECombatMessage pveCombatMessage = message as PvECombatMessage;
                OnPvECombat(null, (pveCombatMessage).EventData);
            });
        }

        private void AddPvPMessage(IMessage message)
        {
            FeedService feedService = ServiceProvider.Current.GetRequiredService<FeedService>();
            feedService.RequestLongDataDeferred(message.FeedEventData).Then(() => {
                // Dispatches on the runtime message type; a message of any other type in this
                // category is dropped without a panel.
                if (message is PvPCombatMessage)
                {
                    OnPvPCombat(null, (message as PvPCombatMessage).EventData);
                }
                else if (message is ShieldedMessage)
                {
                    OnPvPShielded(null, (message as ShieldedMessage).EventData);
                }
                else if (message is ScoutMessage)
                {
                    OnScoutReport(null, (message as ScoutMessage).EventData);
                }
                else if (message is ScoutedMessage)
                {
                    OnScoutTarget(null, (message as ScoutedMessage).EventData);
                }
            });
        }

        private void AddGatherMessage(IMessage message)
        {
            // Gather messages need no feed data and are shown at once.
            OnGather(null, (message as GatherMessage).EventData);
        }

        private void AddAllegianceMessage(IMessage message)
        {
            // Only title changes produce a panel; other allegiance messages are ignored.
            if (message is SoPTitleChangedMessage)
            {
                OnSoPTitleChange(null, (message as SoPTitleChangedMessage).EventData);
            }
        }

        protected void OnPvECombat(object sender, PvECombatEvent e)
        {
            PanelOptions options = new PanelOptions()
            {
                panelType = PanelType.MarchNotification,
                ModelInitArg = new PvENotificationModel(e)
            };

            EnqueuePanel(options);
        }

        protected void OnPvPShielded(object sender, PvPShieldedEvent e)
        {
            PanelOptions options = new PanelOptions()
            {
                panelType = PanelType.MarchNotification,
                ModelInitArg = new PvPNotificationModel(e)
            };

            EnqueuePanel(options);
        }

        protected void OnPvPCombat(object sender, PvPCombatEvent e)
        {
            PanelOptions options = new PanelOptions()
            {
                panelType = PanelType.MarchNotification,
                ModelInitArg = new PvPNotificationModel(e)
            };

            // The panel is enqueued before the inventory work, so the notification still goes out
            // if the bag refresh below throws; the empty catch swallows such exceptions.
            EnqueuePanel(options);

            // refresh stores inventory for defenders, and only if they've lost something
            try
            {
                // Only the defender path is handled here; an attacker gets no bag expiry from this
                // method.
                if (e.Defender.Contains(PlayerModel.Current.MyPlayer.PlayerId))
                {
                    // armies in combat
                    Dictionary<DataID, CombatResolvedTroopDetails> playerDetailList;
                    if (e.Details.TryGetValue(PlayerModel.Current.MyPlayer.PlayerId, out playerDetailList))
                    {
                        foreach (var troopDetail in playerDetailList.Values)
                        {
                            if (troopDetail.killed != 0 ||
                                troopDetail.Wounded != 0)
                            {
                                //we lost or wounded units during combat, refresh our bags
                                InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                                inventoryCache.ExpireBagCache(ReservedDataID.ArmyBag);
                                inventoryCache.ExpireBagCache(ReservedDataID.WoundedBag);
                                // One expiry of both bags is enough, so the scan stops at the
                                // first troop entry with losses.
                                break;
                            }
                        }
                    }

                    // lost loot
                    List<LootItem> playerLootList;
                    if (e.Loot.TryGetValue(PlayerModel.Current.MyPlayer.PlayerId, out playerLootList))
                    {
                        foreach (var lootItem in playerLootList)
                        {
                            // A loot list holding only zero-quantity entries leaves the wallet
                            // cache untouched.
                            if (lootItem.Quantity != 0)
                            {
                                //List not empty, refresh our bags
                                InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                                inventoryCache.ExpireBagCache(ReservedDataID.WalletBag);
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        protected void OnGather(object sender, GatherEvent e)
        {
            PanelOptions options = new PanelOptions() {  
                panelType = PanelType.MarchNotification,
                ModelInitArg = new GatherNotificationModel(e)
            };

            EnqueuePanel(options);
        }

        protected void OnSoPTitleChange(object sender, SeatsOfPower.FeedEvents.SeatOfPowerTitleChanged e)
        {
            // Title changes for other players are skipped; this one uses the plain Notification
            // panel type rather than MarchNotification.
            if (e.PlayerID == PlayerModel.Current.MyPlayer.PlayerId)
            {
                PanelOptions options = new PanelOptions()
                {
                    panelType = PanelType.Notification,
                    ModelInitArg = new TitleNotificationModel(e)
                };

                EnqueuePanel(options);
            }
        }

        protected void OnScoutReport(object sender, ScoutReportEvent e)
        {
            PanelOptions options = new PanelOptions()
            {
                panelType = PanelType.MarchNotification,
                ModelInitArg = new ScoutReportNotificationModel(e)
            };

            EnqueuePanel(options);
        }

        protected void OnScoutTarget(object sender, ScoutingTargetEvent e)
        {
            PanelOptions options = new PanelOptions()
            {
                panelType = PanelType.MarchNotification,
                ModelInitArg = new ScoutingTargetNotificationModel(e)
            };

            EnqueuePanel(options);
        }

        public void EnqueuePanel(PanelOptions panelOptions, FeedbackPriority priority)
        {
            // The panel does not enter the base queue yet: the base enqueue runs only when the
            // FeedbackPriorityQueue executes this entry at the given priority. The call uses base
            // so that it does not loop back into the override below.
            FeedbackPriorityQueue.Current.AddActionPriorityQueueEntry<NotificationPriorityQueueEntry>(() => base.EnqueuePanel(panelOptions), priority, eGameMode.Invalid);
        }

        public override void EnqueuePanel(PanelOptions panelOptions)
        {
            // Every enqueue through the base-class API, including EnqueuePanelCommand, lands here
            // and gets Notification priority.
            EnqueuePanel(panelOptions, FeedbackPriority.Notification);
        }

        public void EnqueueNotificationModel(NotificationModel notification, float duration = 0f)
        {
            PanelOptions options = new PanelOptions();
            options.panelType = PanelType.Notification;
            options.ModelInitArg = notification;
            // A duration of zero keeps whatever Duration the model already has; any other value
            // overwrites it on the caller's model object.
            if (duration != 0f)
            {
                notification.Duration = duration;
            }

            EnqueuePanel(options);
        }
    }
}
