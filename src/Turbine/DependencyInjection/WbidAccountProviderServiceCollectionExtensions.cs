using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.Wbid;

namespace Turbine.DependencyInjection
{
    /// <summary>
    /// <see cref="WbidAccountProvider"/> registering class.
    /// </summary>
    public static class WbidAccountProviderServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the <see cref="WbidAccountProvider"/> class into the specified instance of the <see cref="IServiceCollection"/>.
        /// </summary>
        /// <param name="serviceCollection">An instance of the <see cref="IServiceCollection"/>.</param>
        /// <returns>The specified instance of the <see cref="IServiceCollection"/>.</returns>
        public static IServiceCollection AddWbidAccountProvider(this IServiceCollection serviceCollection)
        {
            // Fails fast on a null collection before anything is registered.
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));
            // Added under the shared provider interface alongside other providers; calling this
            // twice registers the provider twice.
            return serviceCollection.AddSingleton<IAccountProvider, WbidAccountProvider>();
        }
    }
}
