/*
 * Value type for resource ids: a string compared case-insensitively. Equality and hashing both use
 * ordinal ignore-case rules, so ids work as dictionary keys, while ordering uses current-culture
 * ignore-case rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Turbine.Resources
{
	public struct ResourceId 
		: IEquatable<ResourceId>

	{
		#region Nested Types

		private class ResourceIdNormalizedValueComparer : IComparer<ResourceId>
		{
			public int Compare(ResourceId x, ResourceId y)
			{
				return string.Compare(x.Value, y.Value, ValueComparison);
			}
		}	//	ResourceIdNormalizedValueComparer

		#endregion

		/// <summary>
		/// Built from the empty string, so IsValid is false; default(ResourceId) has a null Value
		/// instead, which ToString shows as "(invalid)" and which does not equal Invalid.
		/// </summary>
		public static readonly ResourceId Invalid = (ResourceId)string.Empty;
		public static readonly IComparer<ResourceId> NormalizedValueComparer = new ResourceIdNormalizedValueComparer();
		public static readonly IComparer<string> ValueComparer = StringComparer.CurrentCultureIgnoreCase;
		public static readonly StringComparison ValueComparison = StringComparison.CurrentCultureIgnoreCase;
		public static readonly IEqualityComparer<string> ValueEqualityComparer = StringComparer.OrdinalIgnoreCase;

		public string Value
		{
			get;
		}

		public string NormalizedValue
		{
			// Lower-cased with invariant rules; a null Value stays null.
			get { return Value?.ToLowerInvariant(); }
		}

		public bool IsValid
		{
			get { return !string.IsNullOrEmpty(Value); }
		}

		public ResourceId(string idString)
		{
			// Null becomes the empty string; other strings go through
			// StringLookup.Current.GetString.
			Value = idString == null ? string.Empty : StringLookup.Current.GetString(idString);
		}

		public static implicit operator ResourceId(string idString)
		{
			return new ResourceId(idString);
		}

		/// <summary>
		/// Gives the id for the string from <see cref="ResourceIdTable.Current"/>, so ids differing only in case
		/// share the first spelling seen.
		/// </summary>
		public static ResourceId Create(string idString)
		{
			return ResourceIdTable.Current.GetOrCreate(idString);
		}

		public override string ToString()
		{
			return Value ?? "(invalid)";
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ResourceId))
			{
				return false;
			}

			return Equals((ResourceId)obj);
		}

		public override int GetHashCode()
		{
			// Uses the same comparer as == and Equals, so ids that are equal ignoring case hash
			// alike.
			return ValueEqualityComparer.GetHashCode(Value);
		}

		public static bool operator ==(ResourceId left, ResourceId right)
		{
			return ValueEqualityComparer.Equals(left.Value, right.Value);
		}

		public static bool operator !=(ResourceId left, ResourceId right)
		{
			return !(left == right);
		}

		public bool Equals(ResourceId other)
		{
			return ValueEqualityComparer.Equals(Value, other.Value);
		}

		public static IEnumerable<ResourceId> ToIds(IEnumerable<string> stringIds)
		{
			// Evaluated lazily; null strings become empty, invalid ids.
			return stringIds.Select(stringId => new ResourceId(stringId));
		}
	}
}
