/*
 * Tracks the state of one subscription for each category: which feed IDs it covers, the latest
 * event ID recorded, and whether history has arrived. The first AddFeed for a category sets its
 * history flag to false, and ReceivedHistory later sets it to true. Later AddFeed calls leave the
 * flag as it is.
 */
using System;
using System.Collections.Generic;
using Turbine.Logging;

namespace FeedServiceClient
{
    internal class SubscriptionInfo
    {
        private IDictionary<string, IList<Guid>> feedIDsByCategory;
        private IDictionary<string, long> latestEventIDByCategory;
        private IDictionary<string, bool> historyReceivedByCategory;

        public SubscriptionInfo()
        {
            feedIDsByCategory = new Dictionary<string, IList<Guid>>();
            latestEventIDByCategory = new Dictionary<string, long>();
            historyReceivedByCategory = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Yields every feed ID across all categories, reading the dictionaries anew on each
        /// enumeration. An ID added under two categories, or twice under one, is yielded each time
        /// it was added.
        /// </summary>
        public IEnumerable<Guid> AllFeedIDs
        {
            get
            {
                foreach (IList<Guid> feedIDs in feedIDsByCategory.Values)
                    foreach (Guid feedID in feedIDs)
                        yield return feedID;
            }
        }

        public void AddFeed(string category, Guid feedID, long latestEventID)
        {
            AddFeed(category, feedID);
            // This overwrites any earlier value, so the last feed added for a category sets that
            // category's latest event ID.
            latestEventIDByCategory[category] = latestEventID;
        }

        public void AddFeed(string category, Guid feedID)
        {
            bool historyReceived;
            // Only a category seen for the first time gets false. A later feed in the same
            // category does not reset a flag that is already true.
            if (!historyReceivedByCategory.TryGetValue(category, out historyReceived))
                historyReceivedByCategory.Add(category, false);

            IList<Guid> feedIDs;
            if (!feedIDsByCategory.TryGetValue(category, out feedIDs))
            {
                feedIDs = new List<Guid>();
                feedIDsByCategory.Add(category, feedIDs);
            }

            feedIDs.Add(feedID);
        }

        /// <summary>
        /// On a miss, feedIDs is null. On a hit it is the stored list itself, so later AddFeed
        /// calls show up in it.
        /// </summary>
        public bool TryGetFeedID(string category, out IEnumerable<Guid> feedIDs)
        {
            IList<Guid> feedIDList;
            bool found = feedIDsByCategory.TryGetValue(category, out feedIDList);
            feedIDs = feedIDList;
            return found;
        }

        public bool TryGetLatestEventID(string category, out long latestEvenrID)
        {
            return latestEventIDByCategory.TryGetValue(category, out latestEvenrID);
        }

        public void ReceivedHistory(string category)
        {
            // The indexer assignment also works for a category that was never passed to AddFeed.
            historyReceivedByCategory[category] = true;
        }

        /// <summary>
        /// An unknown category reads as false.
        /// </summary>
        public bool CheckIfReceivedHistory(string category)
        {
            bool historyReceived;
            if (historyReceivedByCategory.TryGetValue(category, out historyReceived))
                return historyReceived;

            return false;
        }
    }
}
