/*
 * Base class for the feed commands. Each instance gets a new random CommandID when it is built and
 * keeps its request payload in Data. Subclasses supply the command name through CommandString and
 * decide in HandleResponse what a reply means by returning a promise.
 */
using System;
using GameShared;
using Turbine.Threading.Deferrable;

namespace FeedServiceClient
{
    public abstract class FeedCommand<TData> : IFeedCommand<TData>
        where TData : new()
    {
        public FeedCommand(TData data)
        {
            CommandID = Guid.NewGuid();
            Data = data;
        }

        public Guid CommandID
        {
            get;
            internal set;
        }

        public TData Data
        {
            get;
            private set;
        }

        public abstract string CommandString
        {
            get;
        }

        public abstract IPromise HandleResponse(CommandResponse response);
    }
}
