/*
 * Registers the binary serialization services as singletons on a service collection, each method
 * first rejecting a null collection and returning it for chaining. Overloads that take a configure
 * callback build their dictionary or type list inside a factory lambda, so the callback runs only
 * when the singleton is first resolved, not at registration. The type serializer methods all
 * register under IBinaryTypeSerializer, so calling more than one adds competing registrations for
 * the same service type.
 */
using System;
using System.Collections.Generic;
using Turbine.IO;

namespace Turbine.DependencyInjection
{
	public static class BinaryServiceCollectionExtensions
	{
		/// <summary>
		/// A null configureFormats is allowed and yields a resolver built over an empty dictionary.
		/// </summary>
		public static IServiceCollection AddBinaryObjectFormatResolver( this IServiceCollection serviceCollection, Action<IDictionary<Type, IBinaryObjectFormat>> configureFormats )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			return serviceCollection.AddSingleton<IBinaryObjectFormatResolver>( ( sp ) =>
			{
				var formats = new Dictionary<Type, IBinaryObjectFormat>();

				configureFormats?.Invoke( formats );

				return new BinaryObjectFormatResolver( formats ); 
			} );
		}

		public static IServiceCollection AddBinaryObjectFormatByNameResolver( this IServiceCollection serviceCollection )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			return serviceCollection.AddSingleton<IBinaryObjectFormatByNameResolver, BinaryObjectFormatByNameResolver>();
		}

		public static IServiceCollection AddBinaryTypeSerializer( this IServiceCollection serviceCollection )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			return serviceCollection.AddSingleton<IBinaryTypeSerializer, BinaryTypeSerializer>();
		}

		public static IServiceCollection AddBinaryTypeLookupSerializer( this IServiceCollection serviceCollection, IEnumerable<Type> types )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			// The types sequence is captured by the lambda and handed to the constructor only at
			// first resolution; it is not null-checked here.
			return serviceCollection.AddSingleton<IBinaryTypeSerializer>( ( sp ) => { return new BinaryTypeLookupSerializer( types ); } );
		}	

		public static IServiceCollection AddBinaryUnpackedTypeLookupSerializer( this IServiceCollection serviceCollection, IEnumerable<Type> types )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			return serviceCollection.AddSingleton<IBinaryTypeSerializer>( ( sp ) => { return new BinaryUnpackedTypeLookupSerializer( types ); } );
		}	

		/// <summary>
		/// Callback overload: the list starts empty, the callback fills it in place, and a null
		/// callback leaves it empty.
		/// </summary>
		public static IServiceCollection AddBinaryTypeLookupSerializer( this IServiceCollection serviceCollection, Action<IList<Type>> configure )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			return serviceCollection.AddSingleton<IBinaryTypeSerializer>( ( sp ) =>
			{
				var types = new List<Type>();

				configure?.Invoke( types );

				return new BinaryTypeLookupSerializer( types );
			} );
		}

		public static IServiceCollection AddBinaryUnpackedTypeLookupSerializer( this IServiceCollection serviceCollection, Action<IList<Type>> configure )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			return serviceCollection.AddSingleton<IBinaryTypeSerializer>( ( sp ) =>
			{
				var types = new List<Type>();

				configure?.Invoke( types );

				return new BinaryUnpackedTypeLookupSerializer( types );
			} );
		}

		public static IServiceCollection AddResolvingBinaryObjectFormat( this IServiceCollection serviceCollection )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			// Registers the resolving format under the plain IBinaryObjectFormat service type.
			return serviceCollection.AddSingleton<IBinaryObjectFormat, ResolvingBinaryObjectFormat>();
		}
	}
}
