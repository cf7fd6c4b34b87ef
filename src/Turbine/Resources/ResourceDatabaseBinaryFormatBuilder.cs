using System;
using System.Collections.Generic;
using Turbine.DependencyInjection;
using Turbine.IO;

namespace Turbine.Resources
{
	/// <summary>
	/// Handed to the configuration callback of a <see cref="ResourceDatabaseBinaryFormat{TDatabase, TEntry}"/>:
	/// either register services directly on <see cref="ServiceCollection"/>, or name the entry formats with
	/// <see cref="WithFormat{T}"/> and let the builder register the resolver and the type table around them.
	/// </summary>
	public class ResourceDatabaseBinaryFormatBuilder
	{
		private readonly Dictionary<Type, IBinaryObjectFormat> formats = new Dictionary<Type, IBinaryObjectFormat>();

		public ResourceDatabaseBinaryFormatBuilder(IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));
			ServiceCollection = serviceCollection;
		}

		public IServiceCollection ServiceCollection { get; }

		/// <summary>
		/// Reads and writes entries of type <typeparamref name="T"/> with the given format.
		/// </summary>
		public ResourceDatabaseBinaryFormatBuilder WithFormat<T>(IBinaryObjectFormat format)
			where T : ResourceDatabaseEntry
		{
			Guard.Argument.IsNotNull(format, nameof(format));
			formats[typeof(T)] = format;
			return this;
		}

		/// <summary>
		/// Registers the formats named through <see cref="WithFormat{T}"/>, if any.
		/// </summary>
		internal void Apply()
		{
			if (formats.Count == 0)
			{
				return;
			}

			ServiceCollection.AddBinaryObjectFormatResolver(table =>
			{
				foreach (var format in formats)
				{
					table[format.Key] = format.Value;
				}
			});
			ServiceCollection.AddValueOwner<IBinaryTypeSerializer>();
			ServiceCollection.AddResolvingBinaryObjectFormat();
		}
	}
}
