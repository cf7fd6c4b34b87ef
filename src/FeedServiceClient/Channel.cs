/*
 * Value key that pairs a feed GUID with a category string; equality and hashing both use the two
 * fields, so two channels built from the same pair match as dictionary or set keys.
 */
using System;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace FeedServiceClient
{
    internal struct Channel : IEquatable<Channel>
    {
        private readonly Guid feedID;
        private readonly string category;

        public Guid FeedID { get { return feedID; } }
        public string Category { get { return category; } }

        public Channel(Guid feedID, string category)
        {
            this.feedID = feedID;
            this.category = category;
        }

        public override string ToString()
        {
            return String.Format("[{0}, {1}]", FeedID, Category);
        }

        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 33) + FeedID.GetHashCode();
            // A null category hashes like an empty string, but Equals still tells null and ""
            // apart; that only means they share a hash.
            hash = (hash * 33) + (Category ?? String.Empty).GetHashCode();
            return hash;
        }

        public override bool Equals(object obj)
        {
            return (obj is Channel) && Equals((Channel)obj);
        }

        public bool Equals(Channel other)
        {
            // Category uses string ==, so the match is ordinal and case-sensitive; two null
            // categories are equal.
            return this.feedID == other.feedID && this.category == other.category;
        }
    }
}
