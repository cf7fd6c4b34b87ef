/*
 * Binary format base for entries: writes the id string and then a uint version, and reads them
 * back in that order into an instance from CreateDatabaseEntry. Subclasses extend Populate and
 * Write for their own fields.
 */
using System;
using System.IO;
using System.Text;
using Turbine.ComponentModel;
using Turbine.DependencyInjection;
using Turbine.IO;

namespace Turbine.Resources
{
	public abstract class ResourceDatabaseEntryBinaryFormat : ResourceDatabaseEntryBinaryFormat<ResourceDatabaseEntry>
	{
	}

	public abstract class ResourceDatabaseEntryBinaryFormat<T>
		: BinaryObjectFormat<ResourceDatabaseEntry>
		where T : ResourceDatabaseEntry, new()
	{
		protected abstract ResourceDatabaseEntry CreateDatabaseEntry();

		public ResourceDatabaseEntryBinaryFormat()
			: base(null, Encoding.ASCII)
		{
		}

		public sealed override ResourceDatabaseEntry Read(ISerializationContext context, BinaryReader reader)
		{
			// CreateDatabaseEntry must return a T, or this cast throws InvalidCastException.
			var instance = (T)CreateDatabaseEntry();
			Populate(context, reader, instance);
			return instance;
		}

		protected virtual void Populate(ISerializationContext context, BinaryReader reader, T instance)
		{
			// The string becomes a ResourceId through its implicit conversion.
			instance.ResourceId = reader.ReadString();
			instance.Version = reader.ReadUInt32();
		}

		public sealed override void Write(ISerializationContext context, BinaryWriter writer, ResourceDatabaseEntry instance)
		{
			Write(context, writer, (T)instance);
		}

		protected virtual void Write(ISerializationContext context, BinaryWriter writer, T instance)
		{
			// Subclasses that write more fields must read them in Populate in the same order.
			writer.Write(instance.ResourceId.Value);
			writer.Write(instance.Version);
		}
	}
}
