/*
 * Typed base class for object formats. Subclasses implement the typed Read and Write, and the
 * untyped IObjectReader and IObjectWriter members forward to them, casting on the way. It also
 * keeps separate service configurations for reading and writing, which subclasses use to build a
 * nested serialization context for each direction.
 */
using System;
using System.IO;
using Turbine.DependencyInjection;

namespace Turbine.IO
{
	/// <summary>
	/// Typed base of the formats; the untyped reader and writer forward to the typed members.
	/// </summary>
	public abstract class ObjectFormat<T> : IObjectFormat<T>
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

		public abstract T Read(ISerializationContext context, Stream stream);

		public abstract void Write(ISerializationContext context, Stream stream, T instance);

		object IObjectReader.Read(ISerializationContext context, Stream stream)
		{
			return Read(context, stream);
		}

		void IObjectWriter.Write(ISerializationContext context, Stream stream, object instance)
		{
			// A null instance fails this check too, because null is not T, and the message then
			// names its type as "null".
			Guard.Argument.IsTrue(instance is T, nameof(instance), "Invalid object of type \"{0}\" passed to \"{1}\".", instance?.GetType().Name ?? "null", GetType());
			Write(context, stream, (T)instance);
		}

		protected ISerializationContext CreateReaderSerializationContext(ISerializationContext context)
		{
			// With no reader configuration this returns the caller's context unchanged, or the
			// empty context when that is null.
			return ObjectFormatUtils.CreateSerializationContext(context, configureReaderServices);
		}

		protected ISerializationContext CreateWriterSerializationContext(ISerializationContext context)
		{
			return ObjectFormatUtils.CreateSerializationContext(context, configureWriterServices);
		}
	}
}
