/*
 * Carries a CommandResponse to event handlers. Response can be set through an object initializer.
 */
using System;
using GameShared;

namespace FeedServiceClient
{
    public class CommandResponseEventArgs : EventArgs
    {
        public CommandResponse Response
        {
            get;
            set;
        }
    }
}
