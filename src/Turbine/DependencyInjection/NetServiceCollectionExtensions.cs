/*
 * Registers IWebRequestFactory as a singleton; without a callback the container builds
 * WebRequestFactory itself, otherwise a factory lambda fills fresh options through the callback on
 * first resolution and passes them in.
 */
using System;
using Turbine.Net;

namespace Turbine.DependencyInjection
{
	public static class NetServiceCollectionExtensions
	{
		public static IServiceCollection AddWebRequestFactory( this IServiceCollection serviceCollection, Action<WebRequestFactoryOptions> configure = null )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			if( configure == null )
				serviceCollection.AddSingleton<IWebRequestFactory, WebRequestFactory>();
			else
				serviceCollection.AddSingleton<IWebRequestFactory>( ( sp ) =>
				{
					var options = new WebRequestFactoryOptions();
					configure( options );
					return new WebRequestFactory( options );
				} );

			return serviceCollection;
		}
	}
}
