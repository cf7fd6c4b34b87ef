/*
 * Feed service built on MgpService. The constructor receives the options, log manager, web request
 * factory and service locator, passes them all to the base, then keeps the options for the Options
 * property.
 */
namespace Turbine.Mgp.Feeds
{
    using System;

    using ComponentModel;
    using Json;
    using Logging;
    using Net;
    using Threading.Deferrable;

    public class FeedService : MgpService, IFeedService
    {
        #region Constants

        const string FeedEndpoint = "/v1/feed";

        const string GameProperty = "game";

        #endregion

        #region Properties

        public FeedServiceOptions Options { get; }

        #endregion

        public FeedService(
            FeedServiceOptions options,
            ILogManager logManager,
            IWebRequestFactory webRequestFactory,
            IMgpServiceLocator serviceLocator) :
            base(
                options,
                logManager,
                webRequestFactory,
                serviceLocator)
        {
            // This check runs only after the base constructor has already received the options.
            Guard.Argument.IsNotNull(options, nameof(options));

            Options = options;
        }

        public IPromise<FeedResult> GetFeedDeferred(GetFeedRequest request)
        {
            // A null request throws here before any other work is done.
            Guard.Argument.IsNotNull(request, nameof(request));

            throw new Exception("unimplemented.");
        }
    }
}
