using System;
using Turbine;
using Turbine.Mgp.Accounts;

namespace Turbine.DependencyInjection
{
    /// <summary>
    /// <see cref="IAccountService"/> registering class.
    /// </summary>
    public static class AccountServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the <see cref="IAccountService"/> class into the specified instance of the <see cref="IServiceCollection"/>.
        /// </summary>
        /// <param name="serviceCollection">An instance of the <see cref="IServiceCollection"/>.</param>
        /// <param name="configure">An optional action to configure the <see cref="AccountServiceOptions"/>.</param>
        /// <returns>The specified instance of the <see cref="IServiceCollection"/>.</returns>
        public static IServiceCollection AddMgpAccountService(this IServiceCollection serviceCollection, Action<AccountServiceOptions> configure = null)
        {
            // A null collection fails here, before anything is configured or registered.
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));
            // The configure action may be null, since callers can omit it; the options
            // registration still runs either way.
            serviceCollection.Configure(configure);
            // Singleton, so every consumer shares one account service for the container's
            // lifetime.
            serviceCollection.AddSingleton<IAccountService, AccountService>();
            return serviceCollection;
        }
    }
}
