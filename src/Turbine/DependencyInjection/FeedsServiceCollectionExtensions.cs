/*
 * Registers the feed service with the service collection, applying the optional options callback,
 * and returns the same collection so registrations can be chained.
 */
namespace Turbine.DependencyInjection
{
    using System;

    using Turbine;
    using Turbine.Mgp.Feeds;

    public static class FeedsServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the feed service to the service collection.
        /// </summary>
        public static IServiceCollection AddMgpFeedService(
            this IServiceCollection serviceCollection,
            Action<FeedServiceOptions> configure = null)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            serviceCollection.Configure<FeedServiceOptions>(configure);
            // As a singleton, one FeedService instance is shared by every consumer of
            // IFeedService.
            serviceCollection.AddSingleton<IFeedService, FeedService>();

            return serviceCollection;
        }
    }
}
