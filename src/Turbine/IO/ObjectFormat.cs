using System;
using System.IO;
using Turbine.DependencyInjection;

namespace Turbine.IO
{
	/// <summary>
	/// Base of the formats. Reading and writing each run in a context built from the caller's
	/// context and the services the format was configured with for that direction.
	/// </summary>
	public abstract class ObjectFormat : IObjectFormat
	{
		private readonly Action<IServiceCollection> configureReaderServices;
		private readonly Action<IServiceCollection> configureWriterServices;

		protected ObjectFormat(Action<IServiceCollection> configureServices = null)
			: this(configureServices, configureServices)
		{
		}

		protected ObjectFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
		{
			this.configureReaderServices = configureReaderServices;
			this.configureWriterServices = configureWriterServices;
		}

		public abstract object Read(ISerializationContext context, Stream stream);

		public abstract void Write(ISerializationContext context, Stream stream, object instance);

		protected ISerializationContext CreateReaderSerializationContext(ISerializationContext context)
		{
			return ObjectFormatUtils.CreateSerializationContext(context, configureReaderServices);
		}

		protected ISerializationContext CreateWriterSerializationContext(ISerializationContext context)
		{
			return ObjectFormatUtils.CreateSerializationContext(context, configureWriterServices);
		}
	}

	internal static class ObjectFormatUtils
	{
		/// <summary>
		/// With nothing to add, the caller's context is used as is (or the empty one for null).
		/// </summary>
		public static ISerializationContext CreateSerializationContext(ISerializationContext context, Action<IServiceCollection> configureServices)
		{
			if (configureServices == null)
			{
				return context ?? SerializationContext.Empty;
			}

			return SerializationContext.Build(configureServices, context);
		}
	}
}
