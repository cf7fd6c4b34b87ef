/*
 * Delivers the events in a get_events reply directly to one IFeedSubscriber. An error response
 * becomes a rejected promise before the subscriber is called. Otherwise a named subscriber first
 * gets OnGetEvents. Then each event is tagged with the feed ID and category and passed to
 * OnMessage in order. An exception thrown during this becomes a rejected promise.
 */
using System;
using GameShared;
using Newtonsoft.Json.Linq;
using Turbine.Threading.Deferrable;

namespace FeedServiceClient
{
    public class GetEventsCommand : FeedCommand<GetEventsCommandData>
    {
        private static readonly string commandString = "get_events";

        private IFeedSubscriber subscriber;

        public GetEventsCommand(IFeedSubscriber subscriber, GetEventsCommandData data) : base(data)
        {
            this.subscriber = subscriber;
        }

        public override string CommandString
        {
            get
            {
                return commandString;
            }
        }

        /// <summary>
        /// Receiving all events from the feed. Should be overriden if child wants to do something different with the events. 
        /// </summary>
        public override IPromise HandleResponse(CommandResponse response)
        {
            GameException<FeedCommandStatus> error = FeedService.InterpretCommandErrorIfAny(response);

            if (error != null)
            {
                return Promise.FromException(error);
            }

            try
            {
                if (subscriber is INamedFeedSubscriber) {
                    INamedFeedSubscriber namedSubscriber = (INamedFeedSubscriber) subscriber;
                    namedSubscriber.OnGetEvents();
                }

                // A reply with no events key gives null here, so nothing is delivered, but the
                // promise still succeeds.
                JToken feedEvents = response.Raw ["events"];
                if (feedEvents != null) {
                    // Following First and Next visits each child of events once, in order. Each
                    // event token is changed in place: feed_id is stored as a Guid value and
                    // category as a string. The same two values are also passed to OnMessage as
                    // arguments. This command does not check for a not-modified status and makes
                    // no completion call after the loop.
                    for (JToken feedEvent = feedEvents.First; feedEvent != null; feedEvent = feedEvent.Next) {
                        feedEvent ["feed_id"] = response.FeedID;
                        feedEvent ["category"] = response.Category;
                        subscriber.OnMessage (feedEvent, response.FeedID, response.Category);
                    }
                }
            }
            catch (Exception ex)
            {
                return Promise.FromException(ex);
            }
            
            return Promise.Success;
        }
    }
}
