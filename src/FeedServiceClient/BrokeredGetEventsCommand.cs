/*
 * Handles the reply to a get_events request by passing each returned event to an EventBroker under
 * a Channel built from the response's feed ID and category. The broker is called in a fixed order:
 * HandleGetEvents, then one TryHandleMessage per event, then HandleGetEventsCompleted. An error
 * response or a not-modified status returns early without calling the broker. Any exception is
 * logged and returned as a rejected promise.
 */
using System;
using GameShared;
using Newtonsoft.Json.Linq;
using Turbine.Threading.Deferrable;
using Turbine.Logging;

namespace FeedServiceClient
{
    internal class BrokeredGetEventsCommand : FeedCommand<GetEventsCommandData>
    {
        private static readonly string commandString = "get_events";
        
        private ILogger log;
        private EventBroker broker;
        
        public BrokeredGetEventsCommand(EventBroker broker, GetEventsCommandData data) : base(data)
        {
            this.broker = broker;
            log = LogManager.Current.GetLogger<BrokeredGetEventsCommand>();
        }

        public override string CommandString
        {
            get
            {
                return commandString;
            }
        }

        public override IPromise HandleResponse(CommandResponse response)
        {
            try
            {
                GameException<FeedCommandStatus> error = FeedService.InterpretCommandErrorIfAny(response);

                // A non-null error means the response reported a failure. It is logged and
                // returned as a rejected promise before anything else is read.
                if (error != null)
                {
                    log.Error("Error getting events: {0}", error.Message);
                    return Promise.FromException(error);
                }

                log.Trace("Got response: {0} {1}", response.StatusCode, response.Message);

                // A not-modified status means there are no new events. The broker gets neither the
                // start call nor the completion call, and the promise still succeeds.
                if (response.StatusCode == FeedService.CommandFeedNotModified)
                {
                    log.Trace("Feed not modified");
                    return Promise.Success;
                }

                Channel channel = new Channel(response.FeedID, response.Category);

                broker.HandleGetEvents(channel);

                // Each event object is changed in place before the broker receives it. feed_id is
                // added as the string form of the feed Guid, and the event's own id is copied into
                // event_id, so a handler can read both keys from the item alone.
                foreach (JObject item in response.Raw["events"])
                {
                    item["feed_id"] = response.FeedID.ToString();
                    item["event_id"] = item["id"];
                    broker.TryHandleMessage(channel, item);
                }

                broker.HandleGetEventsCompleted(channel);
            }
            catch (Exception ex)
            {
                log.Error("Error handling response: {0}", ex.Message);
                return Promise.FromException(ex);
            }

            return Promise.Success;
        }
    }
}
