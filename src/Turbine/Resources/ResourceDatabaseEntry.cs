/*
 * Base resource database entry holding a ResourceId and a version, both set through
 * SealableObject's SetProperty. Equality uses both values, while NormalizedValueComparer orders
 * entries by id alone.
 */
using System;
using System.Collections.Generic;
using Turbine.ComponentModel;

namespace Turbine.Resources
{
	public class ResourceDatabaseEntry 
		: SealableObject
		, System.IEquatable<ResourceDatabaseEntry>
		, IResourceMetadata
	{
		public class ResourceIdNormalizedValueComparer : IComparer<ResourceDatabaseEntry>
		{
			public int Compare(ResourceDatabaseEntry x, ResourceDatabaseEntry y)
			{
				// Orders by the raw Value with current-culture case-insensitive rules, so "abc"
				// and "ABC" compare as 0.
				return string.Compare(x.ResourceId.Value, y.ResourceId.Value, ResourceId.ValueComparison);
			}
		}	//	ResourceIdNormalizedValueComparer

		public static readonly IComparer<ResourceDatabaseEntry> NormalizedValueComparer = new ResourceIdNormalizedValueComparer();

		private const string IdAttribute = "ID";

		private ResourceId resourceId;
		private uint version;

		public ResourceDatabaseEntry()
		{
		}

		public ResourceDatabaseEntry(ResourceId resourceId, uint version)
		{
			ResourceId = resourceId;
			Version = version;
		}

		public override bool Equals(object compare)
		{
			return Equals(compare as ResourceDatabaseEntry);
		}

		public override int GetHashCode()
		{
			// Combines the same two values that Equals compares, so equal entries get equal
			// hashes.
			return HashUtils.Generate(ResourceId.GetHashCode(), Version.GetHashCode());
		}

		public override string ToString()
		{
			return string.Format("Resource \"{0}\", version {1}", ResourceId, Version);
		}

		public bool Equals(ResourceDatabaseEntry compare)
		{
			// Ids match case-insensitively, so "Foo" version 1 equals "foo" version 1 but not
			// "Foo" version 2.
			return	compare != null &&
					Equals(ResourceId, compare.ResourceId) &&
					Equals(Version, compare.Version);
		}

		public ResourceId ResourceId
		{
			get { return resourceId; }
			set { SetProperty(ref resourceId, value); }
		}

		public uint Version
		{
			get { return version; }
			set { SetProperty(ref version, value); }
		}
	}
}
