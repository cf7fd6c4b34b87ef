/*
 * Files feed events into five message folders and keeps the total of their unread counts.
 * Initialize registers one listener for each pairing of feed category, event type and folder. Each
 * listener files later events as new, while the history its registration returns is filed at once
 * as old. The folders are made in the constructor, so they exist before Initialize hands them to
 * the listeners. When a folder raises UnreadCountChanged, the center sums all five again into
 * UnreadTotal.
 */
using System;
using System.Collections.Generic;
using FeedServiceClient;
using GameClient.SeatsOfPower.FeedEvents;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;

namespace GameClient
{
    /// <summary>
    /// The player's inbox: the reports and notices the feeds deliver, sorted into folders. Events
    /// already in the feed's history when the game starts are filed silently; later ones also raise
    /// the folder's OnNewMessageAdded (the notification queue shows them).
    /// </summary>
    public class MessageCenter : NotificationObject, IInitializeService
    {
        /// <summary>
        /// Sum of the five folders' unread counts, recomputed whenever one of them changes.
        /// </summary>
        private int unreadTotal;

        public MessageCenter(RoninFeedService roninFeedService, ILogManager logManager)
        {
            RoninFeedService = roninFeedService;
            Log = logManager.GetLogger<MessageCenter>();

            PvECombatCategory = new MessageCategory();
            PvPCombatCategory = new MessageCategory();
            GatherCategory = new MessageCategory();
            AllegianceCategory = new MessageCategory();
            SystemCategory = new MessageCategory();
            foreach (MessageCategory category in Categories)
            {
                // Every folder reports to the same recount, which sums all five folders rather
                // than applying a difference.
                category.UnreadCountChanged += (s, e) => UpdateUnreadTotal();
            }
        }

        public static MessageCenter Current
        {
            get { return ServiceProvider.Current.GetRequiredService<MessageCenter>(); }
        }

        private RoninFeedService RoninFeedService { get; set; }

        private ILogger Log { get; set; }

        /// <summary>
        /// Battles against monsters and seat garrisons.
        /// </summary>
        public MessageCategory PvECombatCategory { get; private set; }

        /// <summary>
        /// Battles against players, shielded attacks and scouting reports.
        /// </summary>
        public MessageCategory PvPCombatCategory { get; private set; }

        public MessageCategory GatherCategory { get; private set; }

        /// <summary>
        /// Seats of power changing owner or titles.
        /// </summary>
        public MessageCategory AllegianceCategory { get; private set; }

        public MessageCategory SystemCategory { get; private set; }

        /// <summary>
        /// A new array on each read, always in this order; it is used both for subscribing and for
        /// summing.
        /// </summary>
        private IEnumerable<MessageCategory> Categories
        {
            get { return new[] { PvECombatCategory, PvPCombatCategory, GatherCategory, AllegianceCategory, SystemCategory }; }
        }

        public int UnreadTotal
        {
            get { return unreadTotal; }
            private set { SetProperty(ref unreadTotal, value, "UnreadTotal"); }
        }

        public void Initialize()
        {
            // Several event types share a feed category (the combat category feeds three), and
            // several feeds fill one folder; scouting reports and shielded attacks, for example,
            // go to PvP combat. History is filed in call order, but MessageCategory.Add inserts
            // each message by timestamp, so a folder's order does not depend on the order of these
            // calls.
            Listen<PlayerInfoServiceSubscriber, PvECombatEvent>(PlayerInfoServiceSubscriber.CombatCategory, PvECombatCategory, e => new PvECombatMessage(e));
            Listen<PlayerInfoServiceSubscriber, PvPCombatEvent>(PlayerInfoServiceSubscriber.CombatCategory, PvPCombatCategory, e => new PvPCombatMessage(e));
            Listen<PlayerInfoServiceSubscriber, PvPShieldedEvent>(PlayerInfoServiceSubscriber.CombatCategory, PvPCombatCategory, e => new ShieldedMessage(e));
            Listen<PlayerInfoServiceSubscriber, ScoutReportEvent>(PlayerInfoServiceSubscriber.ScoutingCategory, PvPCombatCategory, e => new ScoutMessage(e));
            Listen<PlayerInfoServiceSubscriber, ScoutingTargetEvent>(PlayerInfoServiceSubscriber.ScoutingCategory, PvPCombatCategory, e => new ScoutedMessage(e));
            Listen<PlayerInfoServiceSubscriber, GatherEvent>(PlayerInfoServiceSubscriber.GatheringCategory, GatherCategory, e => new GatherMessage(e));
            Listen<PlayerInfoServiceSubscriber, SoPPvECombatEvent>(PlayerInfoServiceSubscriber.SopCategory, PvECombatCategory, e => new SoPPvECombatMessage(e));
            Listen<PlayerInfoServiceSubscriber, SoPPvPCombatEvent>(PlayerInfoServiceSubscriber.SopCategory, PvPCombatCategory, e => new SoPPvPCombatMessage(e));
            Listen<PlayerInfoServiceSubscriber, SeatOfPowerTitleChanged>(PlayerInfoServiceSubscriber.SopCategory, AllegianceCategory, e => new SoPTitleChangedMessage(e));
            Listen<MapServiceSubscriber, SeatOfPowerOwnerChanged>(MapServiceSubscriber.SopCategory, AllegianceCategory, e => new SoPOwnerChangedMessage(e));
            Listen<MapServiceSubscriber, SystemEvent>(MapServiceSubscriber.SystemCategory, SystemCategory, e => new SystemMessage(e));
            Listen<MapServiceSubscriber, RawSystemEvent>(MapServiceSubscriber.SystemCategory, SystemCategory, e => new RawSystemMessage(e));
        }

        /// <summary>
        /// Files the events of one type from one feed category as messages of one folder.
        /// </summary>
        private void Listen<TSubscriber, TEventData>(string feedCategory, MessageCategory category, Func<TEventData, Message> createMessage)
            where TSubscriber : Subscriber
            where TEventData : FeedEventData
        {
            // The listener files each later event as new. What AddListener returns is filed as
            // old, without raising OnNewMessageAdded or triggering inventory updates.
            IEnumerable<FeedEventData> history = RoninFeedService.AddListener<TSubscriber, TEventData>(feedCategory, (sender, e) => File(category, createMessage, e, true));
            // With no history, only the listener is registered.
            if (history == null)
            {
                return;
            }

            foreach (FeedEventData eventData in history)
            {
                // Only events of TEventData are filed by this call; other events are skipped.
                TEventData typedEventData = eventData as TEventData;
                if (typedEventData != null)
                {
                    File(category, createMessage, typedEventData, false);
                }
            }
        }

        private void File<TEventData>(MessageCategory category, Func<TEventData, Message> createMessage, TEventData eventData, bool isNew)
            where TEventData : FeedEventData
        {
            // An exception from making or adding one message is logged and swallowed, so the rest
            // of the history still gets filed and the feed callback does not throw.
            try
            {
                // An event that arrives both in the history and through the listener ends up in
                // the folder once, because Add rejects a message whose id and type the folder
                // already holds.
                category.Add(createMessage(eventData), isNew);
            }
            catch (Exception exc)
            {
                Log.Error("Failed to file a {0} message: {1}", typeof(TEventData).Name, exc);
            }
        }

        private void UpdateUnreadTotal()
        {
            // Example: two unread messages in PvE combat and one in System give a total of 3.
            int total = 0;
            foreach (MessageCategory category in Categories)
            {
                total += category.UnreadCount;
            }
            UnreadTotal = total;
        }
    }
}
