/*
 * Base for binary formats that handle one type T. The Stream overloads build a reader or writer
 * context, wrap the caller's stream in a DetachedStream, and open a BinaryReader or BinaryWriter
 * over that wrapper with this format's Encoding. They then pass the new context to the abstract
 * BinaryReader or BinaryWriter overloads that subclasses implement. The explicit non-generic
 * interface members check the object's type and then forward to the typed overloads.
 */
using System;
using System.IO;
using System.Text;
using Turbine.DependencyInjection;

namespace Turbine.IO
{
	public abstract class BinaryObjectFormat<T> : ObjectFormat<T>, IBinaryObjectFormat<T>
	{
		#region Properties

		public Encoding Encoding { get; }

		#endregion

		#region Constructors

		/// <summary>
		/// A null encoding falls back to UTF-8. Every BinaryReader and BinaryWriter this class
		/// creates uses it, so the writing and reading sides must use the same encoding for strings
		/// to round-trip.
		/// </summary>
		public BinaryObjectFormat(Action<IServiceCollection> configureServices = null, Encoding encoding = null) : base(configureServices) => Encoding = encoding ?? Encoding.UTF8;
		public BinaryObjectFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices, Encoding encoding = null) : base(configureReaderServices, configureWriterServices) => Encoding = encoding ?? Encoding.UTF8;

		#endregion

		#region Methods

		public abstract T Read(ISerializationContext context, BinaryReader reader);

		public abstract void Write(ISerializationContext context, BinaryWriter writer, T instance);

		/// <summary>
		/// The subclass reader receives binaryContext, which CreateReaderSerializationContext
		/// derives from the incoming context, rather than the context passed in.
		/// </summary>
		public override T Read(ISerializationContext context, Stream stream)
		{
			var binaryContext = CreateReaderSerializationContext(context);
			// A BinaryReader disposes the stream it wraps when it is disposed, so that disposal
			// reaches the wrapper rather than the caller's stream object.
			using (var unclosableStream = new DetachedStream(stream))
			{
				using (var reader = new BinaryReader(unclosableStream, Encoding))
				{
					return Read(binaryContext, reader);
				}
			}
		}

		/// <summary>
		/// Unlike the Stream path, no new context is created here: the given context goes straight
		/// to the typed reader, and Guard rejects a null result.
		/// </summary>
		object IBinaryObjectReader.Read(ISerializationContext context, BinaryReader reader)
		{
			var instance = Read(context, reader);
			Guard.State.IsTrue(instance is object, "Deserialized instance \"{0}\" was not of type \"{1}\".", instance?.GetType().Name ?? "null", typeof(T));
			return instance;
		}

		/// <summary>
		/// The "is T" test is false for null, so a null instance is rejected along with any wrong
		/// type. Writing then goes through the Stream overload, which creates the writer context.
		/// </summary>
		void IObjectWriter.Write(ISerializationContext context, Stream stream, object instance)
		{
			Guard.Argument.IsTrue(instance is T, nameof(instance), $"Invalid object of type \"{instance?.GetType().Name ?? "null"}\" passed to \"{GetType()}\".");
			var genericInstance = (T)instance;
			Write(context, stream, genericInstance);
		}

		public override void Write(ISerializationContext context, Stream stream, T instance)
		{
			var binaryContext = CreateWriterSerializationContext(context);
			using (var unclosableStream = new DetachedStream(stream))
			{
				using (var writer = new BinaryWriter(unclosableStream, Encoding))
				{
					Write(binaryContext, writer, instance);
				}
			}
		}

		/// <summary>
		/// The same type check applies, but the context is forwarded unchanged to the typed writer,
		/// with no CreateWriterSerializationContext step.
		/// </summary>
		void IBinaryObjectWriter.Write(ISerializationContext context, BinaryWriter writer, object instance)
		{
			Guard.Argument.IsTrue(instance is T, nameof(instance), $"Invalid object of type \"{instance?.GetType().Name ?? "null"}\" passed to \"{GetType()}\".");
			var genericInstance = (T)instance;
			Write(context, writer, genericInstance);
		}

		#endregion
	}
}
