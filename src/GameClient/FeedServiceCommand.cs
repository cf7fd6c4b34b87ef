/*
 * Lets an admin subscribe to a feed by id under "feedservice subscribe", then shows each message,
 * connection event and error that the feed service reports in the admin box. The subscribe
 * subcommand wraps the id and the admin box in a private subscriber object and hands it to the
 * FeedService from the service provider. From then on the service calls that subscriber back. Each
 * callback routes its text through the Unity task scheduler instead of writing to the box
 * directly.
 */
using System;
using System.Collections.Generic;
using FeedServiceClient;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.Threading.Tasks;

namespace GameClient
{
    class FeedServiceSubscribeCommand : IAdminBoxCommand
    {
        /// <summary>
        /// Subscriber that reports to one admin box; it asks to be subscribed, is not limited by
        /// location and uses an empty category.
        /// </summary>
        private class AdminCommandFeedSubscriber : IFeedSubscriber
        {
            public AdminCommandFeedSubscriber(Guid feedId, AdminInputBox adminBox)
            {
                this.FeedId = feedId;
                this._adminBox = adminBox;
            }

            public Guid FeedId { get; private set; }
            public bool RequiresSubscribe { get { return true; } }
            public bool RestrictLocation { get { return false; } }
            public string Category 
            { 
                get 
                {
                    return String.Empty;
                } 
            }

            /// <summary>
            /// Queues the write on the Unity task scheduler, so the admin box is updated from a
            /// scheduler task rather than from whatever context delivered the feed callback.
            /// </summary>
            private void OutputMessage(string message)
            {
                IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
                scheduler.QueueTask(() => { this._adminBox.AddOutputText(message); });
            }

            public void OnMessage(JToken data, Guid feedId, string category)
            {
                this.OutputMessage("Feed Message: " + data);
            }

            public void OnFirstConnect()
            {
                this.OutputMessage("OnFirstConnect");
            }

            public void OnConnect()
            {
                this.OutputMessage("OnConnect");
            }

            public void OnDisconnect()
            {
                this.OutputMessage("OnDisconnect");
            }

            public void OnError(int statusCode, string errorCode)
            {
                this.OutputMessage(String.Format("Feed error: {0} {1}", statusCode, errorCode));
            }

            public Guid Subscribe()
            {
                return Guid.Empty;
            }

            public Guid Unsubscribe()
            {
                return Guid.Empty;
            }

            private AdminInputBox                   _adminBox;
        }

        public FeedServiceSubscribeCommand()
        {
            
        }

        public string CommandName
        {
            get{
                return "subscribe";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "subscribe <feed_id>: Subscribe to the specified feed";
        }

        public bool Execute(string feedId, AdminInputBox adminBox)
        {
            FeedService feedService = ServiceProvider.Current.GetRequiredService<FeedService>();
            // new Guid throws a FormatException when feedId is not a GUID string, and then nothing
            // is subscribed.
            feedService.SubscribeDeferred(new AdminCommandFeedSubscriber(new Guid(feedId), adminBox));

            return true;
        }
    }

    class FeedServiceCommand : TopLevelAdminCommand 
    {
        public FeedServiceCommand()
        {
            // FeedServiceSubscribeCommand is the only subcommand and is reached by its name
            // "subscribe".
            AddSubCommands(new List<IAdminBoxCommand>()
                {
                    new FeedServiceSubscribeCommand()
                });
        }

        public override string CommandName
        {
            get{
                return "feedservice";
            }
        }
    }
}
