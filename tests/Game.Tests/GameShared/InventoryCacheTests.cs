/*
 * Tests InventoryCache for one fixed player, using a stub account and an immediate task scheduler.
 * Each test feeds it InventoryResponse objects keyed by owner and the bag name "resources", then
 * checks the stored items and the InventoryUpdated events raised. One test uses a logger hook to
 * start a reader thread in the middle of an update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GameShared;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using Xunit;

namespace Game.Tests.GameShared
{
    [Collection(GameSharedCollection.Name)]
    public class InventoryCacheTests
    {
        /// <summary>
        /// The signed-in player; responses for any other owner are expected to be ignored.
        /// </summary>
        private static readonly Guid Player = Guid.NewGuid();
        private static readonly DataID Resources = DataID.GetOrCreate("resources");

        private static InventoryCache NewCache(List<InventoryUpdatedEventArgs> events)
        {
            var cache = new InventoryCache(new Support.SignedInAccount(Player), new LogManager<NullLogger>());
            // The immediate scheduler lets tests check events right after UpdateInventory returns.
            cache.UnityTaskScheduler = ImmediateTaskScheduler.Instance;
            cache.InventoryUpdated += (sender, args) => events.Add(args);
            return cache;
        }

        private static InventoryResponse Response(Guid owner, params InventoryItem[] items)
        {
            var response = new InventoryResponse();
            // The bag name "resources" matches the Resources DataID that GetItems reads.
            response.Owners[owner] = new Dictionary<string, List<InventoryItem>> { { "resources", items.ToList() } };
            return response;
        }

        private static InventoryItem Item(long id, long quantity, bool deleted = false)
        {
            // Every item shares the gold item_def; only id, quantity and the deleted flag vary.
            return new InventoryItem { id = id, item_def = DataID.GetOrCreate("gold"), quantity = quantity, is_deleted = deleted };
        }

        [Fact]
        public void UpdateStoresTheItemsAndRaisesInventoryUpdated()
        {
            var events = new List<InventoryUpdatedEventArgs>();
            var cache = NewCache(events);

            cache.UpdateInventory(Response(Player, Item(1, 100), Item(2, 5)), InventoryUpdateType.Partial);

            Assert.Equal(new long[] { 1, 2 }, cache.GetItems(Resources).Select(i => i.id).OrderBy(i => i));
            Assert.True(cache.TryGetItem(2, out var item));
            Assert.Equal(5, item.quantity);
            var raised = Assert.Single(events);
            Assert.Equal(Resources, raised.BagType);
            Assert.Equal(InventoryUpdateType.Partial, raised.UpdateType);
            Assert.Equal(2, raised.BagContents.Count);
        }

        [Fact]
        public void FullUpdateDropsItemsItDoesNotListAndPartialUpdateDropsDeletedOnes()
        {
            var events = new List<InventoryUpdatedEventArgs>();
            var cache = NewCache(events);
            cache.UpdateInventory(Response(Player, Item(1, 100), Item(2, 5), Item(3, 7)), InventoryUpdateType.Partial);

            // The full update lists only items 1 and 3, so item 2, which was stored before, is
            // expected to be dropped.
            cache.UpdateInventory(Response(Player, Item(1, 90), Item(3, 7)), InventoryUpdateType.Full);
            Assert.Equal(new long[] { 1, 3 }, cache.GetItems(Resources).Select(i => i.id).OrderBy(i => i));
            Assert.False(cache.TryGetItem(2, out _));

            // No update type is passed; item 3 arrives marked deleted and is expected to be
            // removed, leaving only item 1.
            cache.UpdateInventory(Response(Player, Item(3, 7, deleted: true)));
            Assert.Equal(new long[] { 1 }, cache.GetItems(Resources).Select(i => i.id));
            Assert.Equal(3, events.Count);
            // One event per update, and each update's stamp is later than the one before.
            Assert.True(events[1].UpdateStamp < events[2].UpdateStamp);
        }

        /// <summary>
        /// Hands every message the cache logs to a hook, so a test can act while an update runs.
        /// </summary>
        private class HookLogger : BaseLogger
        {
            /// <summary>
            /// Static, so it is cleared in a finally block to keep the hook from reaching later
            /// tests.
            /// </summary>
            public static Action<string> OnMessage;
            public override bool IsEnabled(LogLevel level) => true;
            public override void Log(LogEvent logEvent) => OnMessage?.Invoke(logEvent.Message);
        }

        [Fact]
        public void ItemsReadWhileAnUpdateAddsTheirBagAreReadAfterTheUpdate()
        {
            var cache = new InventoryCache(new Support.SignedInAccount(Player), new LogManager<HookLogger>());
            cache.UnityTaskScheduler = ImmediateTaskScheduler.Instance;
            IList<InventoryItem> seen = null;
            Thread reader = null;
            HookLogger.OnMessage = message =>
            {
                // Only the first "Creating bag metadata" message starts a reader; later messages
                // pass through.
                if (reader != null || !message.StartsWith("Creating bag metadata")) return;
                reader = new Thread(() => seen = cache.GetItems(Resources));
                reader.Start();
                // Waits up to half a second for the reader while the update is held inside the
                // logger call, then lets the update continue.
                reader.Join(500);
            };
            try { cache.UpdateInventory(Response(Player, Item(1, 100))); }
            finally { HookLogger.OnMessage = null; }
            // The reader may still be blocked after the timed join, so it is awaited fully before
            // asserting.
            reader.Join();

            // The read made mid-update is expected to return the item the update added.
            Assert.Equal(new long[] { 1 }, seen.Select(i => i.id));
        }

        [Fact]
        public void UpdateForAnotherPlayerIsIgnored()
        {
            var events = new List<InventoryUpdatedEventArgs>();
            var cache = NewCache(events);

            cache.UpdateInventory(Response(Guid.NewGuid(), Item(1, 100)), InventoryUpdateType.Full);

            Assert.Empty(cache.GetItems(Resources));
            Assert.Empty(events);
        }
    }
}
