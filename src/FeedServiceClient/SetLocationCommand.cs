/*
 * Sends set_location with its data and reads the reply only as success or failure. An error read
 * from the response becomes a rejected promise, and any other reply succeeds with no further
 * handling.
 */
using GameShared;
using Turbine.Threading.Deferrable;

namespace FeedServiceClient
{
    public class SetLocationCommand : FeedCommand<SetLocationCommandData>
    {
        private static readonly string commandString = "set_location";

        public SetLocationCommand(SetLocationCommandData data) : base(data)
        {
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
            GameException<FeedCommandStatus> error = FeedService.InterpretCommandErrorIfAny(response);

            if (error != null)
            {
                return Promise.FromException(error);
            }

            return Promise.Success;
        }
    }
}
