/*
 * Identifies a profile region by a type and a non-empty name. Instances come from the Create
 * factories, and the hash is computed once in the constructor.
 */
using System;

namespace Turbine.Diagnostics
{
	public class ProfileRegionId
	{
		protected int hashcode;

		public Type Type
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}

		protected ProfileRegionId(Type type, string name)
		{
			Guard.Argument.IsNotNull(type, "type");
			Guard.Argument.IsNotNullOrEmpty(name, "name");

			Type = type;
			Name = name;
			hashcode = HashUtils.Generate(Type, name);
		}

		public static ProfileRegionId Create<T>(string name)
		{
			return Create(typeof(T), name);
		}

		public static ProfileRegionId Create(Type type, string name)
		{
			return new ProfileRegionId(type, name);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ProfileRegionId))
			{
				return false;
			}

			ProfileRegionId other = (ProfileRegionId)obj;

			// Types must be the same instance. Names compare ordinally, with the reference check
			// as a fast path. Any instance passing the is test compares only these two fields.
			return object.ReferenceEquals(Type, other.Type) && (Name == other.Name || Name.Equals(other.Name));
		}

		public override int GetHashCode()
		{
			return hashcode;
		}

		public override string ToString()
		{
			return string.Format("{0}: {1}", Type.FullName, Name);
		}
	}
}
