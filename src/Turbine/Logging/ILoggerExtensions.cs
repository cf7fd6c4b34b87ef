/*
 * Logging helpers that serialize any object to single-line JSON and log it at the chosen level.
 * Each level method passes the JSON as the argument to a "{0}" template rather than as the
 * template itself.
 */
using Newtonsoft.Json;

namespace Turbine.Logging
{
    public static class ILoggerExtensions
    {
        /// <summary>
        /// Every call shares this object. The setter is private, but the settings instance it
        /// returns can still be changed, which affects all later log output.
        /// </summary>
        public static JsonSerializerSettings SerializerSettings { get; private set; } = new JsonSerializerSettings();


        public static void FatalJson(this ILogger logger, object data)
        {
            logger.Fatal("{0}", Serialize(data));
        }
        
        public static void ErrorJson(this ILogger logger, object data)
        {
            logger.Error("{0}", Serialize(data));
        }

        public static void InfoJson(this ILogger logger, object data)
        {
            logger.Info("{0}", Serialize(data));
        }

        public static void DebugJson(this ILogger logger, object data)
        {
            logger.Debug("{0}", Serialize(data));
        }

        public static void TraceJson(this ILogger logger, object data)
        {
            logger.Trace("{0}", Serialize(data));
        }

        public static void WarnJson(this ILogger logger, object data)
        {
            logger.Warn("{0}", Serialize(data));
        }
        
        static string Serialize(object data)
        {
            // The explicit Formatting.None overrides any Formatting in SerializerSettings.
            // Serialization runs before the logger is called, whatever level is enabled, and null
            // data is written as "null".
            return JsonConvert.SerializeObject(data, Formatting.None, SerializerSettings);
        }
    }
}
