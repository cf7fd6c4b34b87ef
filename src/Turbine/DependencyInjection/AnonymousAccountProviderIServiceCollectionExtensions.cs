using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.Anonymous;

namespace Turbine.DependencyInjection
{
    /// <summary>
    /// <see cref="AnonymousAccountProvider"/> registering class. This type cannot be inherited.
    /// </summary>
    public static class AnonymousAccountProviderIServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the <see cref="AnonymousAccountProvider"/> class into the specified instance of the <see cref="IServiceCollection"/>.
        /// </summary>
        /// <param name="serviceCollection">An instance of the <see cref="IServiceCollection"/>.</param>
        /// <returns>The specified instance of the <see cref="IServiceCollection"/>.</returns>
        public static IServiceCollection AddAnonymousAccountProvider(this IServiceCollection serviceCollection)
        {
            // Fails fast on a null collection before anything is registered.
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));
            // Registered against the shared provider interface, so several providers can coexist
            // and are resolved together as a set.
            return serviceCollection.AddSingleton<IAccountProvider, AnonymousAccountProvider>();
        }
    }
}
