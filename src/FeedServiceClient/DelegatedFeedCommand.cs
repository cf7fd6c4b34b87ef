/*
 * Lets a command pass its response to an event handler given at construction, so no subclass
 * override is needed. HandleResponse runs the handler through Deferred.Start and returns that
 * promise. With a null handler the response is ignored.
 */
using System;
using GameShared;
using Turbine.Threading.Deferrable;

namespace FeedServiceClient
{
    /// <summary> A convenience class that implements async && delegates command response handling </summary>
    /// <typeparam name="TData">The feed command data type.</typeparam>
    public abstract class DelegatedFeedCommand<TData> : FeedCommand<TData>
        where TData : new()
    {
        private EventHandler<CommandResponseEventArgs> responseHandler;

        public DelegatedFeedCommand(TData data, EventHandler<CommandResponseEventArgs> responseHandler)
            : base(data)
        {
            this.responseHandler = responseHandler;
        }

        public override IPromise HandleResponse(CommandResponse response)
        {
	        return Deferred.Start(() => 
            {
                OnResponseReceived(new CommandResponseEventArgs() { Response = response });
	        });
        }

        /// <summary>
        /// The sender passed to the handler is this command, so the handler can read its CommandID
        /// or Data.
        /// </summary>
        private void OnResponseReceived(CommandResponseEventArgs e)
        {
            if (responseHandler != null)
                responseHandler(this, e);
        }
    }
}
