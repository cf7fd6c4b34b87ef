/*
 * Extension method that writes one error log entry: a line with the formatted request description,
 * followed by the exception's full text.
 */
using System;
using System.Text;
using Turbine.Logging;

namespace GameClient
{
    internal static class ErrorHandler
    {
        public static void GameServerError(this ILogger logger, Exception ex, string requestDescFormat, params object[] formatArgs)
        {
            StringBuilder message = new StringBuilder();
            string requestDesc = string.Format(requestDescFormat, formatArgs);
            message.AppendFormat("Server Error for request [{0}]\n", requestDesc);
            message.AppendLine(ex.ToString());
            logger.Error(message.ToString());
        }
    }
}
