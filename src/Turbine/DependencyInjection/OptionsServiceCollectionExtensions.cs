/*
 * Wires options objects into the container. Configure registers each non-null callback as an
 * IConfigureOptions<T> with its priority and, once per type, registers T as a singleton built by
 * CreateOptions. ConfigureFactory registers an IOptionsFactory<T> for CreateOptions to use. On
 * first resolution CreateOptions asks the factory for an instance, runs every registered
 * configuration in ascending priority, and seals the result if it is ISealable, so configurations
 * must be registered before T is first resolved.
 */
using System;
using System.Linq;
using Turbine.ComponentModel;
using Turbine.Options;

namespace Turbine.DependencyInjection
{
	public static class OptionsServiceCollectionExtensions
	{
		public static IServiceCollection ConfigureFactory<T>( this IServiceCollection serviceCollection, Func<T> optionsFactory )where T: class, new()
		{
			return ConfigureFactory<T>( serviceCollection, ( sp ) => optionsFactory() );
		}

		public static IServiceCollection ConfigureFactory<T>( this IServiceCollection serviceCollection, Func<IServiceProvider, T> optionsFactory ) where T : class, new()
		{
			return serviceCollection.AddSingleton<IOptionsFactory<T>>( new OptionsFactory<T>( optionsFactory ) );
		}

		/// <summary>
		/// Overloads without a priority use 0; a null Action&lt;T&gt; stays null so no empty
		/// configuration is registered.
		/// </summary>
		public static IServiceCollection Configure<T>( this IServiceCollection serviceCollection, Action<T> configure = null )where T: class, new()
		{
			return Configure( serviceCollection, 0, configure != null ? ( sp, options ) => configure( options ) : (Action<IServiceProvider, T>)null );
		}

		public static IServiceCollection Configure<T>( this IServiceCollection serviceCollection, int priority, Action<T> configure = null ) where T : class, new()
		{
			return Configure( serviceCollection, priority, configure != null ? ( sp, options ) => configure( options ) : (Action<IServiceProvider, T>)null );
		}

		public static IServiceCollection Configure<T>( this IServiceCollection serviceCollection, Action<IServiceProvider, T> configure = null )where T: class, new()
		{
			return Configure( serviceCollection, 0, configure );
		}

		public static IServiceCollection Configure<T>( this IServiceCollection serviceCollection, int priority, Action<IServiceProvider, T> configure = null ) where T : class, new()
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			if( configure != null )
				serviceCollection.AddSingleton<IConfigureOptions<T>>( new ConfigureOptions<T>( configure, priority ) );

			// The IsRegistered check keeps repeated Configure calls from adding T more than once.
			if( !serviceCollection.IsRegistered( typeof( T ) ) )
				serviceCollection.AddSingleton( CreateOptions<T> );

			return serviceCollection;
		}

		private static T CreateOptions<T>( IServiceProvider serviceProvider ) where T : class, new()
		{
			var factory = serviceProvider.GetService<IOptionsFactory<T>>();

			// A missing factory or one returning null falls through to new T().
			var options = factory?.Create( serviceProvider ) ?? default( T );

			if( options == null )
				options = new T();

			var optionConfigurations = serviceProvider.GetServices<IConfigureOptions<T>>();

			// OrderBy is stable: priorities 10, 0, 0 run as the two 0s in registration order, then
			// 10, so the highest priority writes last and wins.
			foreach( var optionConfiguration in optionConfigurations.OrderBy( co => co.Priority ) )
				optionConfiguration.Configure( serviceProvider, options );

			if( options is ISealable sealable )
				sealable.Seal();

			return options;
		}
	}
}
