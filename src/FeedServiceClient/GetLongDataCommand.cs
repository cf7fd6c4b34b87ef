/*
 * Fills an existing FeedEventData with its extended data from a get_longdata reply. After the
 * error check, the reply's event.data object is deserialized onto that same instance. The instance
 * is then marked with LongDataReceived and NotifyUpdated is called, so anything holding the object
 * can see the new fields. Errors in the response or during populating are logged and returned as a
 * rejected promise.
 */
using System;
using GameShared;
using Newtonsoft.Json.Linq;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace FeedServiceClient
{
    internal class GetLongDataCommand : FeedCommand<GetLongDataCommandData>
    {
        private static readonly string commandString = "get_longdata";
        
        private ILogger log;
        private FeedEventData eventData;

        public GetLongDataCommand(FeedEventData eventData, GetLongDataCommandData commandData) : base(commandData)
        {
            log = LogManager.Current.GetLogger<GetLongDataCommand>();
            this.eventData = eventData;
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

                if (error != null)
                {
                    log.Error("Error getting events: {0}", error.Message);
                    return Promise.FromException(error);
                }

                log.Trace("Got response: {0} {1}", response.StatusCode, response.Message);

                // The serializer is shared, so its creation handling is set to Replace only for
                // this call and set back to Auto afterwards. Replace makes collections and nested
                // objects be rebuilt from the reply instead of added to or merged into.
                JsonUtils.IncludeDefaultsSerializer.ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace;
                // If the reply has no event or no data, this line throws. The catch below turns
                // that into a rejected promise.
                JsonUtils.IncludeDefaultsSerializer.Populate(response.Raw["event"]["data"].CreateReader(), eventData);
                JsonUtils.IncludeDefaultsSerializer.ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Auto;

                // The flag is set only after Populate has finished, so a failed fetch leaves it
                // unchanged.
                eventData.LongDataReceived = true;
                eventData.NotifyUpdated();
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
