using System;
using System.IO;
using System.Linq;

namespace Turbine.IO
{
	/// <summary>
	/// A path kept as its '/'-separated segments. Backslashes are taken as separators too.
	/// </summary>
	public struct SegmentedPath
		: IEquatable<SegmentedPath>
	{
		public const char Separator = '/';

		private static readonly char[] Separators = { '/', '\\' };

		private readonly string[] segments;

		/// <summary>
		/// Writes the path as one string (version 1 layouts).
		/// </summary>
		public static IBinaryObjectFormat<SegmentedPath> StringBinaryFormat { get; } = new StringFormat();

		/// <summary>
		/// Writes the path as a packed segment count followed by each segment (version 2 layouts).
		/// </summary>
		public static IBinaryObjectFormat<SegmentedPath> SegmentsBinaryFormat { get; } = new SegmentsFormat();

		public SegmentedPath(string path)
		{
			segments = path?.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
		}

		public SegmentedPath(string[] segments)
		{
			this.segments = segments;
		}

		public string[] Segments => segments ?? new string[0];

		/// <summary>
		/// A path made from null has no segments and gives back null.
		/// </summary>
		public override string ToString()
		{
			return segments == null ? null : string.Join(Separator.ToString(), segments);
		}

		public bool Equals(SegmentedPath other)
		{
			if (segments == null || other.segments == null)
			{
				return segments == other.segments;
			}
			return segments.SequenceEqual(other.segments);
		}

		public override bool Equals(object obj) => obj is SegmentedPath other && Equals(other);

		public override int GetHashCode() => ToString()?.GetHashCode() ?? 0;

		public static bool operator ==(SegmentedPath a, SegmentedPath b) => a.Equals(b);

		public static bool operator !=(SegmentedPath a, SegmentedPath b) => !a.Equals(b);

		private class StringFormat : BinaryObjectFormat<SegmentedPath>
		{
			public override SegmentedPath Read(ISerializationContext context, BinaryReader reader)
			{
				return new SegmentedPath(reader.ReadString());
			}

			public override void Write(ISerializationContext context, BinaryWriter writer, SegmentedPath instance)
			{
				writer.Write(instance.ToString() ?? string.Empty);
			}
		}

		private class SegmentsFormat : BinaryObjectFormat<SegmentedPath>
		{
			public override SegmentedPath Read(ISerializationContext context, BinaryReader reader)
			{
				return new SegmentedPath(reader.ReadArray(reader.ReadString));
			}

			public override void Write(ISerializationContext context, BinaryWriter writer, SegmentedPath instance)
			{
				writer.WriteArray(instance.Segments, writer.Write);
			}
		}
	}
}
