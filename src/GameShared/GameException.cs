/*
 * Exception carrying a typed status and a numeric id, whose message is copied from the inner
 * exception or left empty when there is none.
 */
using System;

namespace GameShared
{
    public class GameException<TStatus> : Exception, IGameError
    {
        public TStatus status { get; private set; }

        public long Id { get; private set; }

        public string StatusCode { get { return status.ToString(); } }

        public GameException( TStatus state, Exception innerException = null, long id = 0 )
            : base( innerException != null? innerException.Message : string.Empty, innerException )
		{
		    status = state;
            Id = id;
		}
	}
}
