/*
 * Writes types as packed integer indices into a table built from a fixed set of types. Reader and
 * writer must build the table from the same set, or the indices will not match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Turbine.IO
{
	public class BinaryTypeLookupSerializer : IBinaryTypeSerializer
	{
		#region Properties

		public IList<Type> TypeList { get; }
		public IDictionary<int, Type> TypeLookup { get; }
		public IDictionary<Type, int> ReverseTypeLookup { get; }

		#endregion

		#region Constructors

		public BinaryTypeLookupSerializer(IEnumerable<Type> types)
		{
			Guard.Argument.IsNotNull(types, nameof(types));
			// Surrogate types are swapped for their targets, duplicates are dropped and the list
			// is sorted by Name, so input order matters only for types with the same Name, which
			// OrderBy keeps in input order.
			TypeList = types.Select(t => ResolveSurrogate(t)).Distinct().OrderBy(t => t.Name).ToList();
			int currentIndex = 0;
			// An index is a type's position in the sorted list: with types named A and B, A is 0
			// and B is 1.
			TypeLookup = TypeList.ToDictionary(t => currentIndex++, t => t);
			ReverseTypeLookup = TypeLookup.ToDictionary(e => e.Value, e => e.Key);
		}

		#endregion

		#region Methods

		private Type ResolveSurrogate(Type type)
		{
			var attribute = TypeExtensions.GetCustomAttribute<ComponentModel.SurrogateForAttribute>(type, false);
			return attribute?.TargetType ?? type;
		}

		public virtual Type ReadType(BinaryReader reader)
		{
			var typeIndex = reader.ReadPackedInt32();
			// An index that is not in the table throws KeyNotFoundException.
			return TypeLookup[typeIndex];
		}

		public void WriteType(BinaryWriter writer, Type type)
		{
			// Surrogates are not resolved here, so the type passed in must be one of the types
			// stored in the table, or the lookup throws KeyNotFoundException.
			writer.WritePacked(ReverseTypeLookup[type]);
		}

		#endregion
	}
}
