/*
 * Logs an exception as one error entry on an ILogger, headed by a request description built with
 * string.Format from the given arguments.
 */
using System;
using Turbine;
using Turbine.Logging;
using System.Text;

namespace GameShared
{
	public static class ErrorHandler
	{
		public static void GameServerError( this ILogger logger, Exception ex, string requestDescFormat, params object[] formatArgs )
		{
			var builder = new StringBuilder();
			string requestDesc = string.Format( requestDescFormat, formatArgs );
			builder.AppendFormat( "Server Error for request [{0}]\n", requestDesc );
			builder.AppendLine( ex.ToString() );

			logger.Error( builder.ToString() );
		}
	}
}
