/*
 * Records a UTC creation time for a resource database and saves or loads it through a given object
 * format. The binary format stores the time as a sortable date string.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Turbine.DependencyInjection;
using Turbine.IO;

namespace Turbine.Resources
{
	public class ResourceDatabaseMetadata
	{
		public DateTime CreatedOn
		{
			get;
			private set;
		}

		public ResourceDatabaseMetadata()
		{
			var now = DateTime.UtcNow;
			// Drops sub-second ticks, e.g. 12:00:05.7 becomes 12:00:05, matching the seconds
			// precision of the "s" string that the binary format writes.
			now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));

			CreatedOn = now;
		}

		public ResourceDatabaseMetadata(DateTime createdOn)
		{
			CreatedOn = createdOn;
		}

		public void Save(string path, IObjectFormat<ResourceDatabaseMetadata> format)
		{
			// FileMode.Create overwrites an existing file.
			using (var fileStream = File.Open(path, FileMode.Create))
			{
				format.Write(null, fileStream, this);
			}
		}

		public static ResourceDatabaseMetadata FromFile(string path, IObjectFormat<ResourceDatabaseMetadata> format)
		{
			using (var fileStream = File.OpenRead(path))
			{
				return format.Read(null, fileStream);
			}
		}

		public static ResourceDatabaseMetadata FromStream(System.IO.Stream stream, IObjectFormat<ResourceDatabaseMetadata> format)
		{
			return format.Read(null, stream);
		}
	}

	public class ResourceDatabaseMetadataBinaryFormat
		: BinaryObjectFormat<ResourceDatabaseMetadata>
	{
		public ResourceDatabaseMetadataBinaryFormat()
			: base(null, null)
		{
		}

		public override ResourceDatabaseMetadata Read(ISerializationContext context, System.IO.BinaryReader reader)
		{
			// The "s" string carries no zone, so the parsed value is marked UTC.
			return new ResourceDatabaseMetadata(DateTime.SpecifyKind(DateTime.Parse(reader.ReadString()), DateTimeKind.Utc));
		}

		public override void Write(ISerializationContext context, System.IO.BinaryWriter writer, ResourceDatabaseMetadata instance)
		{
			// ToUniversalTime converts Local or Unspecified times, treating Unspecified as local.
			writer.Write(instance.CreatedOn.ToUniversalTime().ToString("s"));
		}
	}
}
