/*
 * Holds a name split at underscores into segments, each passed through a string lookup, and
 * compares, hashes and prints it by that segment sequence; for example "bldg_Castle" becomes
 * ["bldg", "Castle"] and prints back as "bldg_Castle".
 */
using System;
using System.Text;
using System.Linq;
using Turbine;
using Turbine.Collections;

namespace GameShared
{
	public struct SegmentedDataIDName : IEquatable<SegmentedDataIDName>
	{
		private static readonly char[] Separators = {'_'};
		private static readonly string SeparatorString = "_";
		private string[] parts;

		public SegmentedDataIDName(string path, IStringLookup stringLookup = null)
		{
			stringLookup = stringLookup ?? StringLookup.Current;

			// A null path leaves parts null, so ToString then returns null rather than an empty
			// string.
			parts = path != null ? path.Split(Separators).Select(e => stringLookup.GetString(e)).ToArray() : null;
		}

		public override bool Equals(object obj) => obj is SegmentedDataIDName && Equals((SegmentedDataIDName)obj);
		public bool Equals(SegmentedDataIDName other) => parts.SafeSequenceEqual(other.parts);	

		public override int GetHashCode() => HashUtils.GetHashCode(parts);

		public override string ToString() => parts == null ? null : string.Join(SeparatorString, parts);
	}
}
