namespace Turbine.Mgp.Feeds
{
    using Threading.Deferrable;

    /// <summary>
    /// Provides access to MGP feeds.
    /// </summary>
    public interface IFeedService
    {
        /// <summary>
        /// Gets a feed.
        /// </summary>
        /// <param name="request">The feed request.</param>
        /// <returns>The promise of the feed result.</returns>
        IPromise<FeedResult> GetFeedDeferred(GetFeedRequest request);
    }
}
