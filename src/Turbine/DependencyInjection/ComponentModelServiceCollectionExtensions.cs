namespace Turbine.DependencyInjection
{
	using Turbine.ComponentModel;

	/// <summary>
	/// Provides a set of static (Shared in Visual Basic) methods for adding services to an <see cref="IServiceCollection" />.
	/// </summary>
	public static class ComponentModelServiceCollectionExtensions
	{
		/// <summary>
		/// Adds a new value owner as a singleton service within the <see cref="IServiceCollection"/>.
		/// </summary>
		/// <seealso cref="ValueOwner{T}"/>
		public static IServiceCollection AddValueOwner<T>( this IServiceCollection serviceCollection )
			where T : class
		{
			Guard.Argument.IsNotNull( serviceCollection, "serviceCollection" );

			// A new owner is created on each call, and the overload below does the registration.
			ValueOwner<T> valueOwner = new ValueOwner<T>();

			return serviceCollection.AddValueOwner<T>( valueOwner );
		}

		/// <summary>
		/// Adds the specified value owner as a singleton service within the <see cref="IServiceCollection"/>.
		/// </summary>
		/// <seealso cref="ValueOwner{T}"/>
		public static IServiceCollection AddValueOwner<T>( this IServiceCollection serviceCollection, IValueOwner<T> valueOwner )
			where T : class
		{
			Guard.Argument.IsNotNull( serviceCollection, "serviceCollection" );
			Guard.Argument.IsNotNull( valueOwner, "valueOwner" );

			// The owner and its Provider are registered together, so IValueOwner<T>,
			// IValueProvider<T> and T all resolve from this one owner.
			return serviceCollection.AddSingleton<IValueOwner<T>>( valueOwner )
									.AddValueProvider<T>( valueOwner.Provider );
		}

		/// <summary>
		/// Adds the specified value provider as a transient service within the <see cref="IServiceCollection"/>.
		/// </summary>
		/// <seealso cref="ValueOwner{T}"/>
		public static IServiceCollection AddValueProvider<T>( this IServiceCollection serviceCollection, IValueProvider<T> valueProvider )
			where T : class
		{
			Guard.Argument.IsNotNull( serviceCollection, "serviceCollection" );
			Guard.Argument.IsNotNull( valueProvider, "valueProvider" );

			return serviceCollection.AddSingleton<IValueProvider<T>>( valueProvider )
									.AddTransient<T>( sp => valueProvider.Value );
		}
	}
}
