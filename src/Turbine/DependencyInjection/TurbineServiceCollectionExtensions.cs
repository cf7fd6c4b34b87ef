namespace Turbine.DependencyInjection
{
	/// <summary>
	/// Provides a set of static (Shared in Visual Basic) methods for adding services to an <see cref="IServiceCollection" />.
	/// </summary>
	public static class TurbineServiceCollectionExtensions
	{
		/// <summary>
		/// Adds a system service that represents the current date/time.
		/// </summary>
		public static IServiceCollection AddSystemDateTimeProvider( this IServiceCollection serviceCollection )
		{
			// The single DateTimeProvider.Default instance is registered, so every consumer shares
			// that object.
			return serviceCollection.AddSingleton<IDateTimeProvider>(DateTimeProvider.Default);
		}

		/// <summary>
		/// Adds a system service that represents random numbers.
		/// </summary>
		/// <see cref="SystemRandom"/>
		public static IServiceCollection AddSystemRandom( this IServiceCollection serviceCollection )
		{
			return serviceCollection.AddSingleton<IRandom, SystemRandom>( ServiceOptions.None );
		}

		/// <summary>
		/// Adds a system service that represents random numbers, seeded with the specified value.
		/// </summary>
		/// <see cref="SystemRandom"/>
		public static IServiceCollection AddSystemRandom( this IServiceCollection serviceCollection, int seed )
		{
			// The seed is captured by the factory, so every SystemRandom it builds starts from the
			// same sequence for that seed.
			return serviceCollection.AddSingleton<IRandom>( sp => new SystemRandom( seed ), ServiceOptions.None );
		}
	}
}
