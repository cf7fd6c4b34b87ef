using global::NLog.Config;
using Turbine.DependencyInjection;

namespace Turbine.Logging.NLog
{
    /// <summary>
    /// Registers NLog as the game's log manager.
    /// </summary>
    public static class NLogServiceCollectionExtensions
    {
        /// <summary>
        /// Registers an <see cref="NLogLogManager"/> as the <see cref="ILogManager"/> (and as
        /// <see cref="LogManager.Current"/>); chain <c>WithXmlConfiguration</c> to load NLog's
        /// configuration.
        /// </summary>
        public static NLogLogManager AddNLog(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            // The targets and layout renderers declared in this assembly (the Unity target, the
            // unity-* and persistent-data-path renderers) must be known before a configuration is read.
            ConfigurationItemFactory.Default.RegisterItemsFromAssembly(typeof(NLogLogManager).Assembly);

            var logManager = new NLogLogManager();
            serviceCollection.AddLogManager(logManager);
            return logManager;
        }
    }
}
