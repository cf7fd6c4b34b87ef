/*
 * Holds a two-int Avro record as a mutable value type. Avro's specific-record code reaches its
 * fields by position through Get and Put, and equality, hashing and text all come from both
 * coordinates.
 */
using System;
using Avro;
using Avro.Specific;

namespace Avro.UnitTest
{
	/// <summary>
	/// The Vector2Int record of the test schemas: two ints, x at field position 0 and y at 1. A
	/// value type, compared by its coordinates.
	/// </summary>
	public struct Vector2Int : ISpecificRecord, IEquatable<Vector2Int>
	{
		/// <summary>
		/// The field order in this schema fixes the positions that Get and Put switch on.
		/// Reordering the fields in the schema means changing both switches to match.
		/// </summary>
		public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"Vector2Int\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"x\",\"type\":\"int\"},{\"name\":\"y\",\"type\":\"int\"}],\"struct\":\"\"}");

		public int x;
		public int y;

		public Vector2Int(int i_x, int i_y)
		{
			x = i_x;
			y = i_y;
		}

		public Schema Schema => _SCHEMA;

		public void Set(int i_x, int i_y)
		{
			x = i_x;
			y = i_y;
		}

		public object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0: return this.x;
			case 1: return this.y;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}

		public void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			// The unboxing cast needs a boxed int. A boxed long or any other type throws
			// InvalidCastException, and null throws NullReferenceException.
			case 0: this.x = (int)fieldValue; break;
			case 1: this.y = (int)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		public bool Equals(Vector2Int other)
		{
			return x == other.x && y == other.y;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2Int && Equals((Vector2Int)obj);
		}

		public override int GetHashCode()
		{
			// Example: (1, 2) hashes to 397 ^ 2 = 399, and (2, 1) to 794 ^ 1 = 795, so swapped
			// coordinates differ. In the default unchecked context, large x wraps instead of
			// throwing.
			return (x * 397) ^ y;
		}

		public static bool operator ==(Vector2Int a, Vector2Int b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector2Int a, Vector2Int b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", x, y);
		}
	}
}
