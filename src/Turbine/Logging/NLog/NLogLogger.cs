/*
 * Adapts Turbine's logger abstraction to one NLog logger. Level checks and events are translated
 * to NLog's levels and handed to the wrapped logger. The Off level never reaches NLog, either as
 * an enabled level or as an event.
 */
using System;

namespace Turbine.Logging.NLog
{
    /// <summary>
    /// Passes Turbine log events to an NLog logger.
    /// </summary>
    public class NLogLogger : BaseLogger
    {
        private readonly global::NLog.Logger logger;

        public NLogLogger(global::NLog.Logger logger)
        {
            Guard.Argument.IsNotNull(logger, nameof(logger));

            this.logger = logger;
        }

        protected override string LoggerName => logger.Name;

        public override bool IsEnabled(LogLevel level)
        {
            // Off is answered false before NLog is asked, because ToNLogLevel would map it to
            // NLog's Off level.
            return level != LogLevel.Off && logger.IsEnabled(ToNLogLevel(level));
        }

        public override void Log(LogEvent logEvent)
        {
            if (logEvent.Level == LogLevel.Off)
            {
                return;
            }

            var logEventInfo = new global::NLog.LogEventInfo(ToNLogLevel(logEvent.Level), logger.Name, logEvent.Message)
            {
                Exception = logEvent.Exception,
                TimeStamp = logEvent.TimeStamp
            };

            // NLog is given this type as the wrapper so that its frames are skipped when NLog
            // works out the calling site for call-site layouts.
            logger.Log(typeof(NLogLogger), logEventInfo);
        }

        private static global::NLog.LogLevel ToNLogLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Trace:
                    return global::NLog.LogLevel.Trace;
                case LogLevel.Debug:
                    return global::NLog.LogLevel.Debug;
                case LogLevel.Information:
                    return global::NLog.LogLevel.Info;
                case LogLevel.Warning:
                    return global::NLog.LogLevel.Warn;
                case LogLevel.Error:
                    return global::NLog.LogLevel.Error;
                case LogLevel.Fatal:
                    return global::NLog.LogLevel.Fatal;
                // Off, and any value not listed above, falls to NLog's Off level.
                default:
                    return global::NLog.LogLevel.Off;
            }
        }
    }
}
