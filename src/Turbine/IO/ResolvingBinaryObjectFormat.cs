using System;
using System.IO;
using Turbine.ComponentModel;

namespace Turbine.IO
{
	/// <summary>
	/// Writes the type of each object ahead of it and passes reading and writing to the format the
	/// resolver returns for that type. The type is written by the serializer the context holds in
	/// an <see cref="IValueOwner{T}"/> of <see cref="IBinaryTypeSerializer"/>, else by the
	/// context's or this format's serializer, else by name.
	/// </summary>
	public class ResolvingBinaryObjectFormat : BinaryObjectFormat
	{
		private static readonly IBinaryTypeSerializer ByNameTypeSerializer = new BinaryTypeSerializer();

		public IBinaryObjectFormatResolver BinaryObjectFormatResolver { get; }

		public IBinaryTypeSerializer BinaryTypeSerializer { get; }

		public ResolvingBinaryObjectFormat(IBinaryObjectFormatResolver binaryObjectFormatResolver, IBinaryTypeSerializer binaryTypeSerializer = null)
		{
			Guard.Argument.IsNotNull(binaryObjectFormatResolver, nameof(binaryObjectFormatResolver));

			BinaryObjectFormatResolver = binaryObjectFormatResolver;
			BinaryTypeSerializer = binaryTypeSerializer;
		}

		public override object Read(ISerializationContext context, BinaryReader reader)
		{
			Guard.Argument.IsNotNull(reader, nameof(reader));

			var instanceType = GetTypeSerializer(context).ReadType(reader);
			Guard.State.IsNotNull(instanceType, "The type of the serialized object could not be resolved.");

			var format = BinaryObjectFormatResolver.GetBinaryObjectFormat(instanceType);
			Guard.State.IsNotNull(format, "No binary format is registered for \"{0}\".", instanceType);

			return format.Read(context, reader);
		}

		public override void Write(ISerializationContext context, BinaryWriter writer, object instance)
		{
			Guard.Argument.IsNotNull(writer, nameof(writer));
			// The runtime type drives resolution, so a null instance cannot be written.
			Guard.Argument.IsNotNull(instance, nameof(instance));

			var targetType = ResolveSurrogate(instance.GetType());

			var format = BinaryObjectFormatResolver.GetBinaryObjectFormat(targetType);
			Guard.State.IsNotNull(format, "No binary format is registered for \"{0}\".", targetType);

			GetTypeSerializer(context).WriteType(writer, targetType);
			format.Write(context, writer, instance);
		}

		private IBinaryTypeSerializer GetTypeSerializer(ISerializationContext context)
		{
			var owned = context?.GetService<IValueOwner<IBinaryTypeSerializer>>()?.Value;
			return owned ?? context?.GetService<IBinaryTypeSerializer>() ?? BinaryTypeSerializer ?? ByNameTypeSerializer;
		}

		/// <summary>
		/// A SurrogateFor attribute declared directly on the type redirects to its target type.
		/// </summary>
		private static Type ResolveSurrogate(Type type)
		{
			var attribute = TypeExtensions.GetCustomAttribute<SurrogateForAttribute>(type, false);
			return attribute?.TargetType ?? type;
		}
	}
}
