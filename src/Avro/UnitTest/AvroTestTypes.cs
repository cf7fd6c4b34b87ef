/*
 * Defines test record types that implement Avro's ISpecificRecord, so Avro's specific reader and
 * writer can move each record's fields by position. Each type returns a shared, pre-parsed static
 * schema from its Schema property. Its Get and Put methods map a field index to a member in the
 * same order as the schema's "fields" array. Equals compares field values, so a record can be
 * checked against its copy after a serialize/deserialize round trip. ToString renders the values
 * for assertion messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avro;

namespace Avro.UnitTest
{
	/// <summary>
	/// Record with an int and a nullable string: index 0 is testValue and index 1 is testString,
	/// matching the schema's field order.
	/// </summary>
	public class TestComplexObject : Avro.Specific.ISpecificRecord
	{
		private int _testValue;

		public int testValue
		{
			get { return _testValue; }
			set { _testValue = value; }
		}

		private string _testString;

		public string testString
		{
			get { return _testString; }
			set { _testString = value; }
		}

		public virtual Schema Schema
		{
			get
			{
				return _SCHEMA;
			}
		}
		// Used by DatumReader.  Applications should not call. 
		public virtual object Get(int fieldPos)
		{
			// Indices follow the schema's field order; any other index, including negative ones,
			// throws AvroRuntimeException.
			switch (fieldPos)
			{
			case 0: return this.testValue;
			case 1: return this.testString;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}

		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			// The unboxing cast needs a boxed Int32 exactly, so a boxed long or short throws
			// InvalidCastException. A null value for index 1 casts to a null string, which the
			// schema's ["null","string"] union permits.
			case 0: this.testValue = (System.Int32)fieldValue; break;
			case 1: this.testString = (System.String)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		public TestComplexObject() { }

		public bool ShouldSerializeSchema()
		{
			// Compact format doesn't need a schema
			return false;
		}

		public TestComplexObject(int intTest, string stringTest)
		{
			this.testValue = intTest;
			this.testString = stringTest;
		}

		/// <summary>
		/// Public static and shared by every instance through the Schema property. The order of its
		/// fields array fixes the indices used by Get and Put.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"TestComplexObject\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"testValue\",\"default\":\"42\",\"type\":\"int\"},{\"name\":\"testString\",\"default\":\"just a cool objecty guy\",\"type\":[\"null\",\"string\"]}]}");

		/// <summary>
		/// Returns false for null. For any object that is not a TestComplexObject it uses object's
		/// reference equality, which returns false because that object cannot be this instance.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			TestComplexObject other = obj as TestComplexObject;
			if (other == null)
			{
				return base.Equals(obj);
			}
			else
			{
				// testString is compared with the static string.Equals, so a null testString
				// compares without throwing.
				return
					testValue == other.testValue &&
					string.Equals(testString, other.testString);
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

        public override string ToString()
		{
			// For example, new TestComplexObject(5, "a") gives "[testValue[5], testString[a]]"; a
			// null testString renders as empty text.
			return string.Format("[testValue[{0}], testString[{1}]]", testValue, testString);
		}

	}
	/// <summary>
	/// Record holding a map of string-to-int maps and a list of string-to-bool maps. It is compared
	/// by content through Equals_Map and Equals_Array.
	/// </summary>
	public class TestNestedObject : Avro.Specific.ISpecificRecord
	{
		private global::System.Collections.Generic.Dictionary<global::System.String,global::System.Collections.Generic.Dictionary<global::System.String,global::System.Int32>> _nestedMap;

		public global::System.Collections.Generic.Dictionary<global::System.String,global::System.Collections.Generic.Dictionary<global::System.String,global::System.Int32>> nestedMap
		{
			get { return this._nestedMap; }
			set { this._nestedMap = value; }
		}

		private global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<global::System.String, bool>> _nestedArray;

		public global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<global::System.String, bool>> nestedArray
		{
			get { return this._nestedArray; }
			set { this._nestedArray = value; }
		}

		public virtual Schema Schema
		{
			get
			{
				return _SCHEMA;
			}
		}
		// Used by DatumReader.  Applications should not call. 
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0: return this.nestedMap;
			case 1: return this.nestedArray;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}

		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			// The casts require exactly these Dictionary and List types, so a value of any other
			// collection type throws InvalidCastException.
			case 0: this.nestedMap = (global::System.Collections.Generic.Dictionary<global::System.String,global::System.Collections.Generic.Dictionary<global::System.String,global::System.Int32>>)fieldValue; break;
			case 1: this.nestedArray = (global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<global::System.String,global::System.Boolean>>)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		public TestNestedObject() { }
        public TestNestedObject(  Dictionary<string, Dictionary<string, int>> nestedMap,  List<Dictionary<string, bool>> nestedArray)
		{
			this.nestedMap = nestedMap;
			this.nestedArray = nestedArray;
		}

		public bool ShouldSerializeSchema()
		{
			// Compact format doesn't need a schema
			return false;
		}

		/// <summary>
		/// Delegates to the two-argument overload and discards its mismatch description.
		/// </summary>
		public override bool Equals(object obj)
		{
			string r;
			return Equals(obj, out r);
		}

		/// <summary>
		/// Checks the map first and then the array, and returns at the first mismatch with
		/// errorString showing both sides. A null or a non-TestNestedObject sets "Other is null"
		/// and falls back to object's reference equality, which is false.
		/// </summary>
		public bool Equals(object obj, out string errorString)
		{
			TestNestedObject other = obj as TestNestedObject;
			if (other == null)
			{
				errorString = "Other is null";
				return base.Equals(obj);
			}
            
            if (!Equals_Map(other))
			{
				errorString = string.Format("nestedMap[{0}] = other.nestedMap[{1}]", ToString_nestedMap(), other.ToString_nestedMap());
				return false;
			}
            
            
			if (!Equals_Array(other))
			{
				errorString = string.Format("nestedArray[{0}] = other.nestedArray[{1}]", ToString_nestedArray(), other.ToString_nestedArray());
				return false;
			}

			errorString = "";

            return true;
		}

		/// <summary>
		/// If either nestedMap is null the result is false, even when both are null. Otherwise the
		/// counts must match, the key sets must match, and each inner map must hold the same pairs.
		/// </summary>
		protected bool Equals_Map(TestNestedObject other)
		{
			if (nestedMap == null && other.nestedMap != null)
			{
				return false;
			}

			if (other.nestedMap == null)
			{
				return false;
			}

			if (nestedMap.Count != other.nestedMap.Count)
			{
				return false;
			}
            
			// Since the counts are equal, no key here missing from other means both key sets are
			// identical, so the indexer at the lookup below cannot throw KeyNotFoundException.
			if (nestedMap.Keys.Except(other.nestedMap.Keys).Any())
			{
				return false;
			}
            
			foreach (KeyValuePair<string, Dictionary<string, int>> kv in nestedMap)
			{
				Dictionary<string, int> s = kv.Value;
				Dictionary<string, int> o = other.nestedMap[kv.Key];
                
				if (s.Count != o.Count)
				{
					return false;
				}

				// Except compares KeyValuePair entries by key and value. With equal counts, any
				// leftover pair means a differing value: s={a:1} and o={a:2} leave (a,1), so the
				// maps are unequal. Entry order inside a dictionary does not matter.
				if (s.Except(o).Any())
				{
					return false;
				}
                
				// you would only ever get here if s and o have the same keys and they map to the same values.
			}

			// If you got here, they must be the same.
			return true;

		}

		/// <summary>
		/// Same null rules as Equals_Map: a null on either side, including both, gives false.
		/// Elements are compared by index, so list order matters; a null element throws
		/// NullReferenceException at the Count check.
		/// </summary>
		protected bool Equals_Array(TestNestedObject other)
		{			
			if (nestedArray == null && other.nestedArray != null)
			{
				return false;
			}

			if (other.nestedArray == null)
			{
				return false;
			}

			if (nestedArray.Count != other.nestedArray.Count)
			{
				return false;
			}

			for (int i = 0; i < nestedArray.Count; i++)
			{
				Dictionary<string, bool> s = nestedArray[i];
				Dictionary<string, bool> o = other.nestedArray[i];
                
				if (s.Count != o.Count)
				{
					return false;
				}

				if (s.Except(o).Any())
				{
					return false;
				}
                
				// you would only ever get here if s and o have the same keys and they map to the same values.
			}

			// If you got here, they must be the same.
			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Returns "null" for a null map and "" for an empty one. For example, {"a":{"x":1}}
		/// renders as " [ a :[ x : 1 ]],".
		/// </summary>
		public string ToString_nestedMap()
		{
			if (nestedMap == null)
			{
				return "null";
			}

			string outString = "";
			foreach (KeyValuePair<string, Dictionary<string, int>> kv in nestedMap)
			{
				outString += string.Format(" [ {0} :", kv.Key);
				foreach (KeyValuePair<string, int> kv2 in kv.Value)
				{
					outString += string.Format("[ {0} : {1} ]", kv2.Key, kv2.Value);
				}
				outString += "],";
			}
			return outString;


		}

		/// <summary>
		/// Returns "null" for a null list. For example, [{"k":true}] renders as " [ [ k : True
		/// ],],", because bool.ToString gives "True".
		/// </summary>
		public string ToString_nestedArray()
		{
			if (nestedArray == null)
			{
				return "null";
			}

			string outString = "";
			foreach (Dictionary<string, bool> s in nestedArray)
			{
				outString += " [";
				foreach (KeyValuePair<string, bool> kv in s)
				{
					outString += string.Format(" [ {0} : {1} ],", kv.Key, kv.Value.ToString());
				}
				outString += "],";
			}
			return outString;


		}

        public override string ToString()
		{
			return string.Format("[nestedMap[{0}], nestedArray[{1}]]", ToString_nestedMap(), ToString_nestedArray());
		}

        /// <summary>
        /// Neither field is a union with null, so the schema gives no way to encode a null
        /// nestedMap or nestedArray.
        /// </summary>
        public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"TestNestedObject\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"nestedMap\",\"type\":{\"type\":\"map\",\"values\":{\"type\":\"map\",\"values\":\"int\"}}},{\"name\":\"nestedArray\",\"type\":{\"type\":\"array\",\"items\":{\"type\":\"map\",\"values\":\"boolean\"}}}]}");
	}

	
    
	/// <summary>
	/// Value type with three Vector2Int fields. highResPosition is derived from position by
	/// ConvertCellToHighResInCenter in every constructor and parser below, while Put can assign it
	/// independently.
	/// </summary>
	public struct SimTransform : Avro.Specific.ISpecificRecord
	{
		public Vector2Int position;
		public Vector2Int orient;
		public Vector2Int highResPosition;

		public Schema Schema
		{
			get
			{
				return _SCHEMA;
			}
		}

        public object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0: return this.position;
			case 1: return this.orient;
			case 2: return this.highResPosition;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}

        public void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0: this.position = (Vector2Int)fieldValue; break;
			case 1: this.orient = (Vector2Int)fieldValue; break;
			case 2: this.highResPosition = (Vector2Int)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		public bool ShouldSerializeSchema()
		{
			// Compact format doesn't need a schema
			return false;
		}

		/// <summary>
		/// Doubles each coordinate; for example, cell (3,-2) becomes (6,-4).
		/// </summary>
		public static Vector2Int ConvertCellToHighResInCenter(Vector2Int value)
		{
			return new Vector2Int(value.x * 2, value.y * 2);
		}

		public SimTransform(Vector2Int i_position, Vector2Int i_orient)
		{
			position = i_position;
			highResPosition = ConvertCellToHighResInCenter(i_position);
			orient = i_orient;
		}

		/// <summary>
		/// highResPosition is recomputed from the source's position rather than copied, so a source
		/// whose highResPosition was set through Put gets the derived value in the copy.
		/// </summary>
		public SimTransform(SimTransform i_transform)
		{
			position = i_transform.position;
			highResPosition = ConvertCellToHighResInCenter(i_transform.position);
			orient = i_transform.orient;
		}

		/// <summary>
		/// new SimTransform() zero-fills every field. The assignments then give position (0,0),
		/// highResPosition (0,0) and orient (0,1).
		/// </summary>
		public static SimTransform Default
		{
			get
			{
				SimTransform newSimTransform = new SimTransform();
				newSimTransform.position.x = 0;
				newSimTransform.position.y = 0;
				newSimTransform.highResPosition = ConvertCellToHighResInCenter(newSimTransform.position);
				newSimTransform.orient.x = 0;
				newSimTransform.orient.y = 1;
				return newSimTransform;
			}
		}

		/// <summary>
		/// Expects "px py ox oy" separated by single spaces. Doubled spaces create empty parts that
		/// break the count of four or make int.Parse throw. A bad orient number throws only after
		/// position.Set has run and highResPosition has been recomputed.
		/// </summary>
		public void Set(string value)
		{
			char[] separator = {' '};
			string[] parts = value.Split(separator);
			if (parts.Length != 4)
			{
				throw new FormatException("Attempting to set transform with string that does not have all four values.");
			}

			position.Set(int.Parse(parts[0]), int.Parse(parts[1]));
			highResPosition = ConvertCellToHighResInCenter(position);
			orient.Set(int.Parse(parts[2]), int.Parse(parts[3]));
		}

		/// <summary>
		/// Produces the same four-number form that Set and FromString accept, omitting the derived
		/// highResPosition. For example, position (1,2) with orient (0,1) gives "1 2 0 1".
		/// </summary>
		public override string ToString()
		{
			return position.x + " " + position.y + " " + orient.x + " " + orient.y;
		}

		public string DetailedString()
		{
			return string.Format("pos=<{0},{1}>  hr_pos=<{2},{3}>  orient=<{4},{5}>", position.x, position.y, highResPosition.x, highResPosition.y, orient.x, orient.y);
		}

		/// <summary>
		/// With the wrong part count it returns false and leaves t untouched. Otherwise t is
		/// replaced before parsing, so a later TryParse failure returns false with t partly filled.
		/// </summary>
		public static bool FromString(string str, ref SimTransform t)
		{
			string[] values = str.Split(new char[] {' '});

			if (values.Length != 4)
			{
				return false;
			}

			t = new SimTransform();

			if (!Int32.TryParse(values[0], out t.position.x)) return false;
			if (!Int32.TryParse(values[1], out t.position.y)) return false;
			if (!Int32.TryParse(values[2], out t.orient.x)) return false;
			if (!Int32.TryParse(values[3], out t.orient.y)) return false;

			t.highResPosition = ConvertCellToHighResInCenter(t.position);
			return true;
		}

		/// <summary>
		/// Null gives false. A value that is not a SimTransform goes to ValueType's equality, which
		/// is false for a different type. A SimTransform is compared on all three fields using
		/// Vector2Int's == operator.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (!(obj is SimTransform))
			{
				return base.Equals(obj);
			}

            SimTransform other = (SimTransform)obj;

			// All three Vector2Int values must match.
			return position == other.position &&
				orient == other.orient &&
				highResPosition == other.highResPosition;
        }

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

        /// <summary>
        /// Defines the Vector2Int record inline once for position, then refers to it by name for
        /// orient and highResPosition. Each record also carries an extra "struct" property.
        /// </summary>
        public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"SimTransform\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"position\",\"type\":{\"type\":\"record\",\"name\":\"Vector2Int\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"x\",\"type\":\"int\"},{\"name\":\"y\",\"type\":\"int\"}],\"struct\":\"\"}},{\"name\":\"orient\",\"type\":\"Vector2Int\"},{\"name\":\"highResPosition\",\"type\":\"Vector2Int\"}],\"struct\":\"\"}");
    }


	/// <summary>
	/// Record with three ints and a nullable string at indices 0 to 3, in schema order.
	/// </summary>
	public class LongerTestObject : Avro.Specific.ISpecificRecord
	{
		private int _firstInt;

		public int firstInt
		{
			get { return _firstInt; }
			set { _firstInt = value; }
		}

		private int _secondInt;

		public int secondInt
		{
			get { return _secondInt; }
			set { _secondInt = value; }
		}

		private int _thirdInt;

		public int thirdInt
		{
			get { return _thirdInt; }
			set { _thirdInt = value; }
		}

		private string _stringValue;

		public string stringValue
		{
			get { return _stringValue; }
			set { _stringValue = value; }
		}

		public virtual Schema Schema
		{
			get
			{
				return _SCHEMA;
			}
		}
		// Used by DatumReader.  Applications should not call. 
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0: return this.firstInt;
			case 1: return this.secondInt;
			case 2: return this.thirdInt;
			case 3: return this.stringValue;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}

		/// <summary>
		/// Indices 0 to 2 need a boxed Int32; index 3 accepts a string or null.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0: this.firstInt = (System.Int32)fieldValue; break;
			case 1: this.secondInt = (System.Int32)fieldValue; break;
			case 2: this.thirdInt = (System.Int32)fieldValue; break;
			case 3: this.stringValue = (System.String)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		public LongerTestObject() { }

		public bool ShouldSerializeSchema()
		{
			// Compact format doesn't need a schema
			return false;
		}

		public LongerTestObject(int firstInt, int secondInt, int thirdInt, string stringValue)
		{
			this.firstInt = firstInt;
			this.secondInt = secondInt;
			this.thirdInt = thirdInt;
			this.stringValue = stringValue;
		}

		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"LongerTestObject\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"firstInt\",\"type\":\"int\"},{\"name\":\"secondInt\",\"type\":\"int\"},{\"name\":\"thirdInt\",\"type\":\"int\"},{\"name\":\"stringValue\",\"type\":[\"null\",\"string\"]}]}");

		/// <summary>
		/// Null gives false, and a non-LongerTestObject falls back to reference equality, which is
		/// false. Otherwise all four fields must match, with stringValue compared through the
		/// static string.Equals so a null stringValue does not throw.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			LongerTestObject other = obj as LongerTestObject;
			if (other == null)
			{
				return base.Equals(obj);
			}
			else
			{
				// stringValue is compared with the static string.Equals, so a null stringValue does not throw.
				return
					firstInt == other.firstInt &&
					secondInt == other.secondInt &&
					thirdInt == other.thirdInt &&
					string.Equals(stringValue, other.stringValue);
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// For example, (1, 2, 3, "s") gives "[firstInt[1], secondInt[2], thirdInt[3],
		/// stringValue[s]]".
		/// </summary>
		public override string ToString()
		{
			return string.Format("[firstInt[{0}], secondInt[{1}], thirdInt[{2}], stringValue[{3}]]", firstInt, secondInt, thirdInt, stringValue);
		}

	}

	#region Nested Types
	/// <summary>
	/// Outer level of a three-level chain: NestedTinyRecord holds a SecondNestedTinyRecord, which
	/// holds a TinyRecord whose schema has one long field, m_value.
	/// </summary>
	public class NestedTinyRecord : Avro.Specific.ISpecificRecord
    {
        private SecondNestedTinyRecord _m_recordOneDeep;

        public SecondNestedTinyRecord m_recordOneDeep
        {
            get { return _m_recordOneDeep; }
            set { _m_recordOneDeep = value; }
        }

        public virtual Schema Schema
        {
            get
            {
                return _SCHEMA;
            }
        }
        // Used by DatumReader.  Applications should not call. 
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_recordOneDeep;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            }
        }

        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_recordOneDeep = (SecondNestedTinyRecord)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            }
        }

        /// <summary>
        /// Fills both levels so that ToString and Equals can walk the chain. If Put later stores a
        /// null or a SecondNestedTinyRecord with a null inner record, those two methods throw
        /// NullReferenceException.
        /// </summary>
        public NestedTinyRecord()
        {
            _m_recordOneDeep = new SecondNestedTinyRecord();
            _m_recordOneDeep.m_recordTwoDeep = new TinyRecord();
        }

        public bool ShouldSerializeSchema()
        {
            // Compact format doesn't need a schema
            return false;
        }

        public override string ToString()
        {
            return m_recordOneDeep.m_recordTwoDeep.ToString();
        }

        /// <summary>
        /// A null or a non-NestedTinyRecord goes to reference equality and gives false. Otherwise
        /// only the innermost TinyRecord values are compared, through TinyRecord.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is NestedTinyRecord))
            {
                return base.Equals(obj);
            }
            NestedTinyRecord other = (NestedTinyRecord)obj;
            return m_recordOneDeep.m_recordTwoDeep.Equals(other.m_recordOneDeep.m_recordTwoDeep);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Declares SecondNestedTinyRecord and TinyRecord inline, so this one schema describes the
        /// whole chain.
        /// </summary>
        public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"NestedTinyRecord\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_recordOneDeep\",\"type\":{\"type\":\"record\",\"name\":\"SecondNestedTinyRecord\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_recordTwoDeep\",\"type\":{\"type\":\"record\",\"name\":\"TinyRecord\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_value\",\"type\":\"long\"}]}}]}}]}");
    }
    /// <summary>
    /// Middle level of the chain; its default constructor leaves m_recordTwoDeep null, unlike
    /// NestedTinyRecord's constructor.
    /// </summary>
    public class SecondNestedTinyRecord : Avro.Specific.ISpecificRecord
    {
        private TinyRecord _m_recordTwoDeep;

        public bool ShouldSerializeSchema()
        {
            // Compact format doesn't need a schema
            return false;
        }

        public virtual Schema Schema
        {
            get
            {
                return _SCHEMA;
            }
        }
        public TinyRecord m_recordTwoDeep
        {
            get { return _m_recordTwoDeep; }
            set { _m_recordTwoDeep = value; }
        }

        // Used by DatumReader.  Applications should not call. 
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_recordTwoDeep;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            }
        }

        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_recordTwoDeep = (TinyRecord)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            }
        }

        public SecondNestedTinyRecord()
        { }

        /// <summary>
        /// Repeats the TinyRecord definition inline, so this schema also parses on its own.
        /// </summary>
        public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"SecondNestedTinyRecord\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_recordTwoDeep\",\"type\":{\"type\":\"record\",\"name\":\"TinyRecord\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_value\",\"type\":\"long\"}]}}]}");
    }
	#endregion
}
