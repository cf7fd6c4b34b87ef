/*
 * Indexes feed subscribers on two levels, first by feed Guid and then by category within that
 * feed, so each feed and category pair holds one subscriber. Add creates a feed's inner set on
 * first use. Remove deletes the set once its last category is gone, so GetAllFeeds lists only
 * feeds that still have subscribers. Enumerating the store walks each inner set in turn and yields
 * all their subscribers as one flat sequence. Pending named subscribers are kept in a separate
 * list that is not indexed and not enumerated; Clear empties it along with the feeds.
 */
using System;
using System.Collections.Generic;
using Turbine;

namespace FeedServiceClient
{
    public class FeedSubscriptionStore : IEnumerable<IFeedSubscriber>
    {
        /// <summary>
        /// Maps category to subscriber for a single feed.
        /// </summary>
        private class FeedSubscriptionSet : IEnumerable<IFeedSubscriber>
        {
            private Dictionary<string, IFeedSubscriber> subscribersByCategory;

            public FeedSubscriptionSet()
            {
                subscribersByCategory = new Dictionary<string, IFeedSubscriber>();
            }

            public void Clear()
            {
                subscribersByCategory.Clear();
            }

            public bool IsEmpty()
            {
                return subscribersByCategory.Count == 0;
            }

            public void Add(IFeedSubscriber subscriber)
            {
                Add(subscriber.Category, subscriber);
            }

            /// <summary>
            /// Dictionary.Add throws ArgumentException if the category is already taken in this
            /// feed. A second subscriber for the same feed and category is therefore rejected
            /// rather than replacing the first.
            /// </summary>
            public void Add(string category, IFeedSubscriber subscriber)
            {
                subscribersByCategory.Add(category, subscriber);
            }

            public void Remove(IFeedSubscriber subscriber)
            {
                Remove(subscriber.Category);
            }

            /// <summary>
            /// Removing a category that is not present does nothing.
            /// </summary>
            public void Remove(string category)
            {
                subscribersByCategory.Remove(category);
            }

            public bool TryGet(string category, out IFeedSubscriber subscriber)
            {
                return subscribersByCategory.TryGetValue(category, out subscriber);
            }

            public IEnumerator<IFeedSubscriber> GetEnumerator()
            {
                // The as cast boxes the dictionary's struct enumerator into the generic interface
                // it implements, so the result is not null.
                return subscribersByCategory.Values.GetEnumerator() as IEnumerator<IFeedSubscriber>;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Turns the per-feed sets into one sequence. An outer enumerator walks the sets, and an
        /// inner one walks the subscribers of the current set. Both read the live dictionaries.
        /// Adding or removing feeds or categories while enumerating makes the affected enumerator
        /// throw InvalidOperationException on its next MoveNext.
        /// </summary>
        private class AllSubscribersEnumerator : DisposableObject, IEnumerator<IFeedSubscriber>
        {
            private Dictionary<Guid, FeedSubscriptionSet> feedSubscribers;
            private IEnumerator<FeedSubscriptionSet> subscriptionSets;
            private IEnumerator<IFeedSubscriber> subscribers;

            public AllSubscribersEnumerator(Dictionary<Guid, FeedSubscriptionSet> feedSubscribers)
            {
                this.feedSubscribers = feedSubscribers;
                subscriptionSets = (IEnumerator<FeedSubscriptionSet>)feedSubscribers.Values.GetEnumerator();
            }

            public IFeedSubscriber Current
            {
                get
                {
                    // There is no inner enumerator before the first MoveNext or after the sequence
                    // ends, so Current is null then.
                    if (subscribers == null)
                        return null;

                    return subscribers.Current;
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            public void OnDispose()
            {
                if (subscriptionSets != null)
                    subscriptionSets.Dispose();

                if (subscribers != null)
                    subscribers.Dispose();
            }

            /// <summary>
            /// Keeps advancing until an inner enumerator yields an item. When the current set runs
            /// out, the old inner enumerator is disposed and replaced by one for the next set.
            /// Example: the sets {A,B} and {C} give A, then B; the next call disposes the first
            /// inner enumerator, opens the second and yields C; the call after that finds no more
            /// sets, sets the inner enumerator to null and returns false.
            /// </summary>
            public bool MoveNext()
            {
                while (subscribers == null || !subscribers.MoveNext())
                {
                    if (subscriptionSets == null || !subscriptionSets.MoveNext())
                    {
                        subscribers = null;
                        return false;
                    }

                    if (subscribers != null)
                        subscribers.Dispose();

                    subscribers = subscriptionSets.Current.GetEnumerator();
                }

                return true;
            }

            /// <summary>
            /// Starts again at the first set; the next MoveNext opens a new inner enumerator.
            /// </summary>
            public void Reset()
            {
                subscriptionSets.Reset();
                subscribers = null;
            }
        }
       
        /// <summary>
        /// Maps a feed Guid to that feed's category set. As long as changes go through Add and
        /// Remove, an entry exists only while its set holds at least one subscriber.
        /// </summary>
        private Dictionary<Guid, FeedSubscriptionSet> feedSubscribers;
        private List<INamedFeedSubscriber> pendingNamedSubscribers;

        public FeedSubscriptionStore()
        {
            feedSubscribers = new Dictionary<Guid, FeedSubscriptionSet>();
            pendingNamedSubscribers = new List<INamedFeedSubscriber>();
        }

        public void Clear()
        {
            feedSubscribers.Clear();
            pendingNamedSubscribers.Clear();
        }

        public IEnumerable<Guid> GetAllFeeds()
        {
            return feedSubscribers.Keys;
        }

        /// <summary>
        /// When the feed is unknown, subscribers is set to null and false is returned.
        /// </summary>
        public bool TryGetSubscribers(Guid feedID, out IEnumerable<IFeedSubscriber> subscribers)
        {
            FeedSubscriptionSet subscriptionSet;
            bool found = feedSubscribers.TryGetValue(feedID, out subscriptionSet);
            subscribers = subscriptionSet;
            return found;
        }

        public void Add(IFeedSubscriber subscriber)
        {
            Add(subscriber.FeedId, subscriber.Category, subscriber);
        }

        /// <summary>
        /// Lets a caller file a subscriber under a feed and category other than its own FeedId and
        /// Category. Remove(IFeedSubscriber) looks entries up by those two properties, so an entry
        /// filed this way must be removed with the explicit Remove overload.
        /// </summary>
        public void Add(Guid feedId, string category, IFeedSubscriber subscriber)
        {
            FeedSubscriptionSet subscriptionSet;
            if (!feedSubscribers.TryGetValue(feedId, out subscriptionSet))
            {
                subscriptionSet = new FeedSubscriptionSet();
                feedSubscribers.Add(feedId, subscriptionSet);
            }

            subscriptionSet.Add(category, subscriber);
        }

        public void AddPending(INamedFeedSubscriber subscriber)
        {
            pendingNamedSubscribers.Add(subscriber);
        }

        public void RemovePending(INamedFeedSubscriber namedSubscriber)
        {
            pendingNamedSubscribers.Remove(namedSubscriber);
        }

        public void Remove(IFeedSubscriber subscriber)
        {
            Remove(subscriber.FeedId, subscriber.Category);
        }

        /// <summary>
        /// Unknown feeds and categories are ignored. When the last category is removed, the feed
        /// entry goes too, so GetAllFeeds stops listing it.
        /// </summary>
        public void Remove(Guid feedId, string category)
        {
            FeedSubscriptionSet subscriptionSet;
            if (!feedSubscribers.TryGetValue(feedId, out subscriptionSet))
                return;

            subscriptionSet.Remove(category);

            if (subscriptionSet.IsEmpty())
                feedSubscribers.Remove(feedId);
        }

        /// <summary>
        /// Both the feed and the category must match. A missing feed gives null and false, the same
        /// as a missing category.
        /// </summary>
        public bool TryGetSubscriber(Guid feedID, string category, out IFeedSubscriber subscriber)
        {
            FeedSubscriptionSet subscriptionSet;
            if (!feedSubscribers.TryGetValue(feedID, out subscriptionSet))
            {
                subscriber = null;
                return false;
            }

            return subscriptionSet.TryGet(category, out subscriber);
        }

        /// <summary>
        /// Each call returns a new enumerator over the live dictionary. Pending named subscribers
        /// are not included.
        /// </summary>
        public IEnumerator<IFeedSubscriber> GetEnumerator()
        {
            return new AllSubscribersEnumerator(feedSubscribers);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
