/*
 * Defines a record with twenty-six fields covering ints, strings, booleans, longs, byte arrays,
 * lists, maps, nested records and structs, plus helpers to fill, print and compare it. Avro's
 * specific reader and writer reach the fields through the ISpecificRecord Get and Put methods by
 * position, so the case numbers in those switches must match the field positions in the schema
 * that Schema returns. Init loads fixed values that cover edge cases. Equals(object, out string)
 * walks the schema's fields through Get on both objects and reports the first mismatch. ToString
 * prints one line per field using the ToString_ helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection; using Avro; using Avro.Generic; using Avro.IO; using Avro.Specific;
namespace Avro.UnitTest {    
    public partial class TestSerializationObject : Avro.Specific.ISpecificRecord {
        /// <summary>
        /// Returns the static _SCHEMA, the same instance for every object. Equals casts it to
        /// RecordSchema and uses its field list, so it must describe a record whose field positions
        /// fall in 0 to 25, the range that Get handles.
        /// </summary>
        public virtual Schema Schema { get { return TestSerializationObject._SCHEMA; } }
        /// <summary>
        /// Each property below reads and writes its backing field with no checks, so null and empty
        /// collections pass straight through. Only the constructor, Init and Put give them values.
        /// </summary>
        public int int32Test { get { return this._int32Test; } set { this._int32Test = value; } }
        public System.String stringTest { get { return this._stringTest; } set { this._stringTest = value; } }
        public System.Boolean boolTest { get { return this._boolTest; } set { this._boolTest = value; } }
        public System.Int64 longTest { get { return this._longTest; } set { this._longTest = value; } }
        public List<System.Int32> arrayOfIntsTest { get { return this._arrayOfIntsTest; } set { this._arrayOfIntsTest = value; } }
        public List<TestComplexObject> arrayOfComplexObjects { get { return this._arrayOfComplexObjects; } set { this._arrayOfComplexObjects = value; } }
        public List<System.String> arrayOfStrings { get { return this._arrayOfStrings; } set { this._arrayOfStrings = value; } }
        public System.Byte[] arrayOfUTF8BytesTest { get { return this._arrayOfUTF8BytesTest; } set { this._arrayOfUTF8BytesTest = value; } }
        public System.Byte[] arrayOfBytesTest { get { return this._arrayOfBytesTest; } set { this._arrayOfBytesTest = value; } }
        public List<System.Int32> intListTest { get { return this._intListTest; } set { this._intListTest = value; } }
        public Dictionary<string, TestComplexObject> int32KeyDictionaryTest { get { return this._int32KeyDictionaryTest; } set { this._int32KeyDictionaryTest = value; } }
        public TestComplexObject complexObject { get { return this._complexObject; } set { this._complexObject = value; } }
        public List<List<double>> arrayofArraysOfDoubles { get { return this._arrayofArraysOfDoubles; } set { this._arrayofArraysOfDoubles = value; } }
        public Dictionary<string, List<TestNestedObject>> complexNestedTypeCheck { get { return this._complexNestedTypeCheck; } set { this._complexNestedTypeCheck = value; } }
        public TestStruct structTest { get { return this._structTest; } set { this._structTest = value; } }
        public List<TestStruct> arrayStructTest { get { return this._arrayStructTest; } set { this._arrayStructTest = value; } }
        public Dictionary<string, TestStruct> mapStructTest { get { return this._mapStructTest; } set { this._mapStructTest = value; } }
        public TinyRecord tinyRecordTest { get { return this._tinyRecordTest; } set { this._tinyRecordTest = value; } }
        public Dictionary<string, int> zeroLengthMap { get { return this._zeroLengthMap; } set { this._zeroLengthMap = value; } }
        public List<System.String> zeroLengthArray { get { return this._zeroLengthArray; } set { this._zeroLengthArray = value; } }
        /// <summary>
        /// The constructor gives nullMap an empty map, but Init sets it to null, so after Init it
        /// carries the null case for a map field through Get, ToString and Equals.
        /// </summary>
        public Dictionary<string, int> nullMap { get { return this._nullMap; } set { this._nullMap = value; } }
        public List<System.String> someNullsArray { get { return this._someNullsArray; } set { this._someNullsArray = value; } }
        public List<System.Object> variantSizeArray { get { return this._variantSizeArray; } set { this._variantSizeArray = value; } }
        public Dictionary<string, object> variantSizeMap { get { return this._variantSizeMap; } set { this._variantSizeMap = value; } }
        public Dictionary<string, List<double>> mapOfSimpleArrays { get { return this._mapOfSimpleArrays; } set { this._mapOfSimpleArrays = value; } }
        public NestedTinyRecord nestedTinyRecordTest { get { return this._nestedTinyRecordTest; } set { this._nestedTinyRecordTest = value; } }

        /// <summary>
        /// These are the backing fields, one per property. ToString_complexObject reads
        /// _complexObject directly, while the rest of the class goes through the properties.
        /// </summary>
        private int _int32Test; private System.String _stringTest; private System.Boolean _boolTest; private System.Int64 _longTest; private List<System.Int32> _arrayOfIntsTest; private List<TestComplexObject> _arrayOfComplexObjects; private List<System.String> _arrayOfStrings; private System.Byte[] _arrayOfUTF8BytesTest; private System.Byte[] _arrayOfBytesTest;
        private List<System.Int32> _intListTest;
        private Dictionary<string, TestComplexObject> _int32KeyDictionaryTest;
        private TestComplexObject _complexObject;
        private List<List<double>> _arrayofArraysOfDoubles;
        private Dictionary<string, List<TestNestedObject>> _complexNestedTypeCheck; private TestStruct _structTest; private List<TestStruct> _arrayStructTest; private Dictionary<string, TestStruct> _mapStructTest; private TinyRecord _tinyRecordTest; private Dictionary<string, int> _zeroLengthMap; private List<System.String> _zeroLengthArray; private Dictionary<string, int> _nullMap;
        private List<System.String> _someNullsArray;
        private List<System.Object> _variantSizeArray;
        private Dictionary<string, object> _variantSizeMap;
        private Dictionary<string, List<double>> _mapOfSimpleArrays;
        private NestedTinyRecord _nestedTinyRecordTest;
        
        
        /// <summary>
        /// Maps a schema field position to the current property value, with value-typed fields
        /// returned boxed. Equals calls this on both objects for every schema field, so a position
        /// missing from the switch makes Equals throw the AvroRuntimeException in the default
        /// branch.
        /// </summary>
        public virtual object Get(int fieldPos) {
            switch (fieldPos) {
                case 0: return this.int32Test;
                case 1: return this.stringTest;
                case 2: return this.boolTest;
                case 3: return this.longTest;
                case 4: return this.arrayOfIntsTest;
                case 5: return this.arrayOfComplexObjects;
                case 6: return this.arrayOfStrings;
                case 7: return this.arrayOfUTF8BytesTest;
                case 8: return this.arrayOfBytesTest;
                case 9: return this.intListTest;
                case 10: return this.int32KeyDictionaryTest;
                case 11: return this.complexObject;
                case 12: return this.arrayofArraysOfDoubles;
                case 13: return this.complexNestedTypeCheck;
                case 14: return this.structTest;
                case 15: return this.arrayStructTest;
                case 16: return this.mapStructTest;
                case 17: return this.tinyRecordTest;
                case 18: return this.zeroLengthMap;
                case 19: return this.zeroLengthArray;
                case 20: return this.nullMap;
                case 21: return this.someNullsArray;
                case 22: return this.variantSizeArray;
                case 23: return this.variantSizeMap;
                case 24: return this.mapOfSimpleArrays;
                case 25: return this.nestedTinyRecordTest;
                // Any position outside 0 to 25 ends up here, negative positions included.
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        } public virtual void Put(int fieldPos, object fieldValue) {
            // Put stores a value at a schema position using a direct cast, so the caller must pass
            // exactly the listed type. A wrong type throws InvalidCastException, and null at the
            // int, bool or long positions 0, 2 and 3 throws NullReferenceException on unboxing.
            // Null is stored as is for the string, list, map and byte-array positions.
            switch (fieldPos) {
                case 0: this.int32Test = (System.Int32)fieldValue; break;
                case 1: this.stringTest = (System.String)fieldValue; break;
                case 2: this.boolTest = (System.Boolean)fieldValue; break;
                case 3: this.longTest = (System.Int64)fieldValue; break;
                case 4: this.arrayOfIntsTest = (List<System.Int32>)fieldValue; break;
                case 5: this.arrayOfComplexObjects = (List<TestComplexObject>)fieldValue; break;
                case 6: this.arrayOfStrings = (List<System.String>)fieldValue; break;
                case 7: this.arrayOfUTF8BytesTest = (System.Byte[])fieldValue; break;
                case 8: this.arrayOfBytesTest = (System.Byte[])fieldValue; break;
                // List<int> is the same type as the List<System.Int32> declared for intListTest;
                // it is only written with the keyword.
                case 9: this.intListTest = (List<int>)fieldValue; break;
                case 10: this.int32KeyDictionaryTest = (Dictionary<string, TestComplexObject>)fieldValue; break;
                case 11: this.complexObject = (TestComplexObject)fieldValue; break;
                case 12: this.arrayofArraysOfDoubles = (List<List<double>>)fieldValue; break;
                case 13: this.complexNestedTypeCheck = (Dictionary<string, List<TestNestedObject>>)fieldValue; break;
                case 14: this.structTest = (TestStruct)fieldValue; break;
                case 15: this.arrayStructTest = (List<TestStruct>)fieldValue; break;
                case 16: this.mapStructTest = (Dictionary<string, TestStruct>)fieldValue; break;
                case 17: this.tinyRecordTest = (TinyRecord)fieldValue; break;
                case 18: this.zeroLengthMap = (Dictionary<string, int>)fieldValue; break;
                case 19: this.zeroLengthArray = (List<System.String>)fieldValue; break;
                case 20: this.nullMap = (Dictionary<string, int>)fieldValue; break;
                case 21: this.someNullsArray = (List<System.String>)fieldValue; break;
                case 22: this.variantSizeArray = (List<System.Object>)fieldValue; break;
                case 23: this.variantSizeMap = (Dictionary<string, object>)fieldValue; break;
                case 24: this.mapOfSimpleArrays = (Dictionary<string, List<double>>)fieldValue; break;
                case 25: this.nestedTinyRecordTest = (NestedTinyRecord)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
    } }

        /// <summary>
        /// Gives every string, list, map and byte-array field an empty non-null value and creates a
        /// new instance for each nested object field, so the "null" branches of the ToString_
        /// helpers are not taken on a new object. int32Test, boolTest and longTest keep their
        /// defaults of 0, false and 0.
        /// </summary>
        public TestSerializationObject() {
            this.stringTest = "";
            this.arrayOfIntsTest = new List<int>();
            this.arrayOfComplexObjects = new List<TestComplexObject>();
            this.arrayOfStrings = new List<string>();
            this.arrayOfUTF8BytesTest = new byte[0];
            this.arrayOfBytesTest = new byte[0];
            this.intListTest = new List<int>();
            this.int32KeyDictionaryTest = new Dictionary<string, TestComplexObject>();
            this.complexObject = new TestComplexObject();
            this.arrayofArraysOfDoubles = new List<List<double>>();
            this.complexNestedTypeCheck = new Dictionary<string, List<TestNestedObject>>();
            this.structTest = new TestStruct(); this.arrayStructTest = new List<TestStruct>(); this.mapStructTest = new Dictionary<string, TestStruct>();
            this.tinyRecordTest = new TinyRecord();
            this.zeroLengthMap = new Dictionary<string, int>(); this.zeroLengthArray = new List<string>(); this.nullMap = new Dictionary<string, int>();
            this.someNullsArray = new List<string>();
            this.variantSizeArray = new List<object>();
            this.variantSizeMap = new Dictionary<string, object>();
            this.mapOfSimpleArrays = new Dictionary<string, List<double>>();
            this.nestedTinyRecordTest = new NestedTinyRecord();
        } public bool ShouldSerializeSchema() { return false; }

        /// <summary>
        /// Overwrites every field with fixed values that cover edge cases: the largest long, a null
        /// map, arrays with null elements, zero-length collections, and collections whose elements
        /// differ in type. Each call builds new collections, so two objects that ran Init share no
        /// list or map.
        /// </summary>
        public void Init() {
            this.int32Test = 6;
            // Int64.MaxValue puts the widest possible long, 9223372036854775807, into longTest.
            this.stringTest = "I'm a string!"; this.boolTest = true; this.longTest = System.Int64.MaxValue;
            this.arrayOfIntsTest = new List<Int32>(new Int32[] { 6, 5, 4, 3, 2, 1, 0 });
            this.arrayOfComplexObjects = new List<TestComplexObject> { new TestComplexObject(8, "string[8]"), new TestComplexObject(7, "string[7]"), new TestComplexObject(6, "string[6]"), new TestComplexObject(5, "string[5]"), };
            this.arrayOfStrings = new List<String>(new String[] { "String11", "String10", "String9", "String8" });
            // Stores the text as its UTF-8 bytes. ToString_arrayOfUTF8BytesTest decodes them back
            // into text instead of listing numbers.
            this.arrayOfUTF8BytesTest = System.Text.Encoding.UTF8.GetBytes("I'm just a random stream of bytes...");
            this.arrayOfBytesTest = new Byte[] { 23, 22, 21, 20, 19, 18, 17 }; this.intListTest = new List<Int32>(new Int32[] { 25, 26, 27, 28, 29, 30 });
            this.int32KeyDictionaryTest = new Dictionary<string, TestComplexObject> { { "40", new TestComplexObject(40, "I'm 40") }, { "41", new TestComplexObject(41, "I'm 41") }, { "42", new TestComplexObject(42, "I'm 42") }, { "43", new TestComplexObject(43, "I'm 43") }, { "44", new TestComplexObject(44, "I'm 44") }, { "45", new TestComplexObject(45, "I'm 45") }, };
            this.complexObject = new TestComplexObject( -3, "Value = -3 eh!");
            this.arrayofArraysOfDoubles = new List<List<double>>();
            // Builds six rows of four doubles each. The smallest value is 0.005 and the largest is
            // 50000.
            this.arrayofArraysOfDoubles.Add(new List<double>(new double[] { 0.005, 0.01, 0.02, 0.05 }));
            this.arrayofArraysOfDoubles.Add(new List<double>(new double[] { 0.05, 0.1, 0.2, 0.5 }));
            this.arrayofArraysOfDoubles.Add(new List<double>(new double[] { 0.5, 1, 2, 5 }));
            this.arrayofArraysOfDoubles.Add(new List<double>(new double[] { 50, 100, 200, 500 }));
            this.arrayofArraysOfDoubles.Add(new List<double>(new double[] { 500, 1000, 2000, 5000 }));
            this.arrayofArraysOfDoubles.Add(new List<double>(new double[] { 5000, 10000, 20000, 50000 }));
            // Fills complexNestedTypeCheck with two keys and five nested objects in all, as traced
            // inside that method.
            Init_complexNestedTypeCheck();
            this.structTest = TestStruct.Default;
            this.arrayStructTest = new List<TestStruct>();
            // Each struct is filled field by field. highResPosition is derived from the cell
            // position set just before it, so the position assignments must come first. strM1 to
            // strM3 below repeat these same three sets of values, so arrayStructTest and
            // mapStructTest hold the same contents in list form and in map form.
            TestStruct str1 = new TestStruct(); str1.m_position.x = 22; str1.m_position.y = 22; str1.m_transform.position.x = 33; str1.m_transform.position.y = 44; str1.m_transform.highResPosition = SimTransform.ConvertCellToHighResInCenter(str1.m_transform.position); str1.m_transform.orient.x = 55; str1.m_transform.orient.y = 66;
            str1.m_complexObject = new TestComplexObject { testString = "7777", testValue = 8888 };
            this.arrayStructTest.Add(str1);
            TestStruct str2 = new TestStruct(); str2.m_position.x = 1234; str2.m_position.y = 5678; str2.m_transform.position.x = 90; str2.m_transform.position.y = 123; str2.m_transform.highResPosition = SimTransform.ConvertCellToHighResInCenter(str2.m_transform.position); str2.m_transform.orient.x = 456; str2.m_transform.orient.y = 789;
            str2.m_complexObject = new TestComplexObject { testString = "0123456789", testValue = 123 };
            this.arrayStructTest.Add(str2);
            TestStruct str3 = new TestStruct(); str3.m_position.x = 98765; str3.m_position.y = 43210; str3.m_transform.position.x = 9876; str3.m_transform.position.y = 5432; str3.m_transform.highResPosition = SimTransform.ConvertCellToHighResInCenter(str3.m_transform.position); str3.m_transform.orient.x = 10; str3.m_transform.orient.y = 98;
            str3.m_complexObject = new TestComplexObject { testString = "76543", testValue = 210 };
            this.arrayStructTest.Add(str3);
            this.mapStructTest = new Dictionary<string, TestStruct>();
            TestStruct strM1 = new TestStruct(); strM1.m_position.x = 22; strM1.m_position.y = 22; strM1.m_transform.position.x = 33; strM1.m_transform.position.y = 44; strM1.m_transform.highResPosition = SimTransform.ConvertCellToHighResInCenter(strM1.m_transform.position); strM1.m_transform.orient.x = 55; strM1.m_transform.orient.y = 66;
            strM1.m_complexObject = new TestComplexObject { testString = "7777", testValue = 8888 };
            // The map keys "test 1", "test 2" and "test 3" follow the order of the list entries
            // above.
            this.mapStructTest.Add("test 1", strM1);
            TestStruct strM2 = new TestStruct(); strM2.m_position.x = 1234; strM2.m_position.y = 5678; strM2.m_transform.position.x = 90; strM2.m_transform.position.y = 123; strM2.m_transform.highResPosition = SimTransform.ConvertCellToHighResInCenter(strM2.m_transform.position); strM2.m_transform.orient.x = 456; strM2.m_transform.orient.y = 789;
            strM2.m_complexObject = new TestComplexObject { testString = "0123456789", testValue = 123 };
            this.mapStructTest.Add("test 2", strM2);
            TestStruct strM3 = new TestStruct(); strM3.m_position.x = 98765; strM3.m_position.y = 43210; strM3.m_transform.position.x = 9876; strM3.m_transform.position.y = 5432; strM3.m_transform.highResPosition = SimTransform.ConvertCellToHighResInCenter(strM3.m_transform.position); strM3.m_transform.orient.x = 10; strM3.m_transform.orient.y = 98;
            strM3.m_complexObject = new TestComplexObject { testString = "76543", testValue = 210 };
            this.mapStructTest.Add("test 3", strM3);
            // Sets m_value to 8888888; no other field of TinyRecord is set here.
            this.tinyRecordTest = new TinyRecord() { m_value = 8888888 };
            // zeroLengthMap and zeroLengthArray are new empty collections rather than null, so
            // they carry the empty case separately from nullMap's null case. FieldEquals treats
            // empty and null as different.
            this.zeroLengthMap = new Dictionary<string, int>();
            this.zeroLengthArray = new List<string>();
            this.nullMap = null;
            // Six entries in which strings alternate with nulls. ToString_someNullsArray prints
            // each null as <null>.
            this.someNullsArray = new List<string> { "not null", null, "not null", null, "not null", null };
            // The elements are a null, a TestComplexObject and a LongerTestObject, so one list
            // holds elements of different types. variantSizeMap repeats the same three values
            // under the keys "one", "two" and "three".
            this.variantSizeArray = new List<object> { null, new TestComplexObject(0, "simple object"), new LongerTestObject{ firstInt = 1, secondInt = 2, thirdInt = 3, stringValue="longer object" } };
            this.variantSizeMap = new Dictionary<string, object>{ { "one", null }, { "two", new TestComplexObject(0, "simple object") }, { "three", new LongerTestObject{ firstInt = 1, secondInt = 2, thirdInt = 3, stringValue="longer object" } } };
            // Four keys, each mapping to a list of four doubles. ToString_mapOfSimpleArrays prints
            // the first as [first : 30.5,32.6,34.7,36.8].
            this.mapOfSimpleArrays = new Dictionary<string, List<double>>
                { { "first", new List<double>{ 30.5, 32.6, 34.7, 36.8 } }, { "second", new List<double>{ 40.5, 42.6, 44.7, 46.8 } }, { "third", new List<double>{ 50.5, 52.6, 54.7, 56.8 } }, { "fourth", new List<double>{ 60.5, 62.6, 64.7, 66.8 } } };
            // Writes through the nested chain with no null checks, so it needs the new
            // NestedTinyRecord to already have m_recordOneDeep and its m_recordTwoDeep in place;
            // otherwise this line throws NullReferenceException.
            this.nestedTinyRecordTest = new NestedTinyRecord(); this.nestedTinyRecordTest.m_recordOneDeep.m_recordTwoDeep.m_value = 44444444;
        }     
        /// <summary>
        /// Two keys, each with a list of nested objects holding a map of maps and an array of maps.
        /// </summary>
        void Init_complexNestedTypeCheck() {
            this.complexNestedTypeCheck = new Dictionary<string, List<TestNestedObject>>();
            // k takes the values 1 and 2, which give the keys "nested 1" and "nested 2". The inner
            // loop runs k + 1 times, so the two lists hold 2 and 3 objects.
            for (int k = 1; k <= 2; k++) {
                var list = new List<TestNestedObject>();
                for (int n = 0; n < k + 1; n++) {
                    var nested = new TestNestedObject();
                    // Each object gets one outer key, "outer" + n, whose inner map holds a = k*10
                    // + n and b = its negative. For k = 2 and n = 1, that is outer1 → {a: 21, b:
                    // -21}.
                    nested.nestedMap = new Dictionary<string, Dictionary<string, int>> { { "outer" + n, new Dictionary<string, int> { { "a", k * 10 + n }, { "b", -(k * 10 + n) } } } };
                    // The array holds two maps. The first flags whether n is even; the second
                    // flags whether n is 0 and adds a "key" + k entry set to true. For k = 1 and n
                    // = 0, that gives [{even: true}, {first: true, key1: true}].
                    nested.nestedArray = new List<Dictionary<string, bool>> { new Dictionary<string, bool> { { "even", n % 2 == 0 } }, new Dictionary<string, bool> { { "first", n == 0 }, { "key" + k, true } } };
                    list.Add(nested); }
                this.complexNestedTypeCheck.Add("nested " + k, list); } }
        /// <summary>
        /// Joins one line per schema field, each shaped name[value], with "\n" between lines; after
        /// Init, the first line is int32Test[6]. The trailing comma inside the array initializer is
        /// valid C# and adds no entry.
        /// </summary>
        public override string ToString() { return String.Join("\n", new String[] { 
            String.Format("int32Test[{0}]", int32Test),
            String.Format("stringTest[{0}]", stringTest),
            String.Format("boolTest[{0}]", boolTest),
            String.Format("longTest[{0}]", longTest),
            String.Format("arrayOfIntsTest[{0}]", ToString_arrayOfIntsTest()),
            String.Format("arrayOfComplexObjects[{0}]", ToString_arrayOfComplexObjects()),
            String.Format("arrayOfStrings[{0}]", ToString_arrayOfStrings()),
            String.Format("arrayOfUTF8BytesTest[{0}]", ToString_arrayOfUTF8BytesTest()),
            String.Format("arrayOfBytesTest[{0}]", ToString_arrayOfBytesTest()),
            String.Format("intListTest[{0}]", ToString_intListTest()),
            String.Format("int32KeyDictionaryTest[{0}]", ToString_int32KeyDictionaryTest()),
            String.Format("complexObject[{0}]", ToString_complexObject()),
            String.Format("arrayofArraysOfDoubles[{0}]", ToString_arrayofArraysOfDoubles()),
            String.Format("complexNestedTypeCheck[{0}]", ToString_complexNestedTypeCheck()),
            String.Format("structTest[{0}]", ToString_structTest()),
            String.Format("arrayStructTest[{0}]", ToString_arrayStructTest()),
            String.Format("mapStructTest[{0}]", ToString_mapStructTest()),
            String.Format("tinyRecordTest[{0}]", ToString_tinyRecordTest()),
            String.Format("zeroLengthMap[{0}]", ToString_zeroLengthMap()),
            String.Format("zeroLengthArray[{0}]", ToString_zeroLengthArray()),
            String.Format("nullMap[{0}]", ToString_nullMap()),
            String.Format("someNullsArray[{0}]", ToString_someNullsArray()),
            String.Format("variantSizeArray[{0}]", ToString_variantSizeArray()),
            String.Format("variantSizeMap[{0}]", ToString_variantSizeMap()),
            String.Format("mapOfSimpleArrays[{0}]", ToString_mapOfSimpleArrays()),
            String.Format("nestedTinyRecordTest[{0}]", ToString_nestedTinyRecordTest()),
        });}

        /// <summary>
        /// The list helpers below print a null collection as "null". Otherwise they join the
        /// element strings with commas and no spaces, giving 6,5,4,3,2,1,0 here after Init.
        /// </summary>
        public String ToString_arrayOfIntsTest() {
            return arrayOfIntsTest == null ? "null" : String.Join(",", arrayOfIntsTest.Select(v => v.ToString()).ToArray());}
        public String ToString_arrayOfComplexObjects() {
            return arrayOfComplexObjects == null ? "null" : String.Join(",", arrayOfComplexObjects.Select(v => v.ToString()).ToArray());}
        public String ToString_arrayOfStrings() {
            return arrayOfStrings == null ? "null" : String.Join(",", arrayOfStrings.Select(v => v.ToString()).ToArray());}
        public String ToString_arrayOfUTF8BytesTest() {
            // Decodes the bytes as UTF-8 text rather than listing byte values, so after Init it
            // prints the original sentence. Byte sequences that are not valid UTF-8 come out as
            // replacement characters.
            return arrayOfUTF8BytesTest == null ? "null" : System.Text.Encoding.UTF8.GetString(arrayOfUTF8BytesTest);}
        public String ToString_arrayOfBytesTest() {
            // Lists the raw bytes as decimal numbers: 23,22,21,20,19,18,17 after Init.
            return arrayOfBytesTest == null ? "null" : String.Join(",", arrayOfBytesTest.Select(v => v.ToString()).ToArray());}
        public String ToString_intListTest() {
            return intListTest == null ? "null" : String.Join(",", intListTest.Select(v => v.ToString()).ToArray());}
        public String ToString_int32KeyDictionaryTest() {
            // Prints each entry as [key : value] in the dictionary's enumeration order, separated
            // by commas.
            return int32KeyDictionaryTest == null ? "null" : String.Join(",", int32KeyDictionaryTest.Select(x => String.Format("[{0} : {1}]", x.Key, x.Value.ToString())).ToArray());}
        public String ToString_complexObject() {
            // Reads the backing field directly, which holds the same object the complexObject
            // property returns.
            return _complexObject == null ? "null" : _complexObject.ToString();}
        public String ToString_arrayofArraysOfDoubles() {
            // Prints each inner list in brackets and concatenates the rows with no separator, as
            // in [0.005,0.01,0.02,0.05][0.05,0.1,0.2,0.5]. The numbers use the current culture's
            // number format.
            if(arrayofArraysOfDoubles == null) { return "null"; } else { String a = "";
            foreach(List<double> list in arrayofArraysOfDoubles ) { a += "[" + String.Join(",", list.Select(x => x.ToString()).ToArray()) + "]"; } return a; }}
        public String ToString_complexNestedTypeCheck() {
            if (complexNestedTypeCheck == null) { return "null"; } else {
                String retVal = "";
                // For each key, appends " [ key :", then " [ item ]," for each TestNestedObject
                // (using that object's own ToString), then "],".
                foreach (var entry in complexNestedTypeCheck) { retVal += String.Format(" [ {0} :", entry.Key);
                    foreach (TestNestedObject o in entry.Value) { retVal += String.Format(" [ {0} ],", o.ToString()); }
                    retVal += "],"; }
                // Cuts long output: above 100 characters, it keeps only the first 75 and appends "
                // ...". A 160-character result therefore becomes 79 characters, while a result of
                // 76 to 100 characters is returned whole.
                if (retVal.Length > 100 ) { retVal = String.Format("{0} ...", retVal.Substring(0, 75)); }
                return retVal; } }
        public String ToString_structTest() {
            return structTest.ToString(); }
        public String ToString_arrayStructTest() {
            return arrayStructTest == null ? "null" : String.Join(",", arrayStructTest.Select(v => v.ToString()).ToArray());}
        public String ToString_mapStructTest() {
            return mapStructTest == null ? "null" : String.Join(",", mapStructTest.Select(x => String.Format("[{0} : {1}]", x.Key, x.Value.ToString())).ToArray());}
        public String ToString_tinyRecordTest() {
            return tinyRecordTest == null ? "null" : tinyRecordTest.ToString();}
        public String ToString_zeroLengthMap() {
            return zeroLengthMap == null ? "null" : String.Join(",", zeroLengthMap.Select(x => String.Format("[{0} : {1}]", x.Key, x.Value.ToString())).ToArray());}
        public String ToString_zeroLengthArray() {
            return zeroLengthArray == null ? "null" : String.Join(",", zeroLengthArray.Select(v => v.ToString()).ToArray());}
        public String ToString_nullMap() {
            // After Init, nullMap is null, so this prints "null". On a new object, the map is
            // empty, so this prints an empty string instead.
            return nullMap == null ? "null" : String.Join(",", nullMap.Select(x => String.Format("[{0} : {1}]", x.Key, x.Value.ToString())).ToArray());}
        public String ToString_someNullsArray() {
            // Prints null elements as <null>, so the value from Init reads not null,<null>,not
            // null,<null>,not null,<null>.
            return someNullsArray == null ? "null" : String.Join(",", someNullsArray.Select(v => v == null ? "<null>" : v.ToString()).ToArray());}
        public String ToString_variantSizeArray() {
            // Prints elements of any type using their own ToString, and nulls as <null>.
            return variantSizeArray == null ? "null" : String.Join(",", variantSizeArray.Select(v => v == null ? "<null>" : v.ToString()).ToArray());}
        public String ToString_variantSizeMap() {
            return variantSizeMap == null ? "null" : String.Join(",", variantSizeMap.Select(v => String.Format("[{0} : {1}]", v.Key, v.Value == null ? "<null>" : v.Value.ToString() )).ToArray());
        }
        public String ToString_mapOfSimpleArrays() {
            // Joins both the entries and the values inside each entry with commas, so entries are
            // told apart only by their brackets: [first : 30.5,32.6,34.7,36.8],[second : ...].
            return mapOfSimpleArrays == null ? "null" : String.Join(",", mapOfSimpleArrays.Select(v => String.Format("[{0} : {1}]", v.Key, v.Value == null ? "<null>" : String.Join(",", v.Value.Select(u => u.ToString()).ToArray()) )).ToArray());
        }
        public String ToString_nestedTinyRecordTest() {
            // Walks the chain of nested records and reports how deep the first null sits: <null>
            // for the outer record, record-><null> one level down, record->record-><null> two
            // levels down. Otherwise it prints the innermost record. Unlike the other helpers, it
            // returns "<null>" rather than "null" when the field itself is null.
            return nestedTinyRecordTest == null ? "<null>" : nestedTinyRecordTest.m_recordOneDeep == null ? "record-><null>" : nestedTinyRecordTest.m_recordOneDeep.m_recordTwoDeep == null ? "record->record-><null>" : nestedTinyRecordTest.m_recordOneDeep.m_recordTwoDeep.ToString(); }

        /// <summary>
        /// Delegates to the two-argument overload and discards the message.
        /// </summary>
        public override bool Equals(object obj) { var error = ""; return Equals(obj, out error); }

        /// <summary>
        /// Compares every schema field in order; error names the first field that differs and
        /// shows both values.
        /// </summary>
        public bool Equals(object obj, out string error) {
            // `as` yields null both for a null argument and for an object of any other type, so
            // both cases report "Other is null".
            TestSerializationObject other = obj as TestSerializationObject;
            if (other == null) { error = "Other is null"; return false; }
            // Walks the fields in schema order and reads them from both objects by position
            // through Get, so only fields the schema lists are compared. The cast requires Schema
            // to be a RecordSchema.
            var fields = ((RecordSchema)Schema).Fields;
            for (int i = 0; i < fields.Count; i++) {
                object mine = Get(fields[i].Pos); object theirs = other.Get(fields[i].Pos);
                // The message formats each value with its ToString, so collections show their type
                // name, such as System.Collections.Generic.List`1[System.Int32], rather than their
                // contents. A scalar mismatch reads like int32Test[6] = other.int32Test[0].
                if (!FieldEquals(mine, theirs)) { error = String.Format("{0}[{1}] = other.{0}[{2}]", fields[i].Name, mine, theirs); return false; } }
            error = "";
            return true; }
        /// <summary>
        /// Maps and arrays are compared entry by entry, anything else by its own Equals.
        /// </summary>
        static bool FieldEquals(object a, object b) {
            // Two nulls are equal, but a null and a non-null are not. For example, nullMap is null
            // after Init, and comparing it with the empty map a new object holds returns false.
            if (a == null || b == null) { return a == null && b == null; }
            // Maps are equal when they have the same count and every key of a is found in b with a
            // value that is equal by this same method; entry order plays no part. An IDictionary
            // paired with something that is not a dictionary skips this block and falls through to
            // the checks below.
            if (a is System.Collections.IDictionary && b is System.Collections.IDictionary) {
                var da = (System.Collections.IDictionary)a; var db = (System.Collections.IDictionary)b;
                if (da.Count != db.Count) { return false; }
                // The counts match and every key of a is present in b, so both maps have the same
                // set of keys.
                foreach (System.Collections.DictionaryEntry entry in da) { if (!db.Contains(entry.Key) || !FieldEquals(entry.Value, db[entry.Key])) { return false; } }
                return true; }
            // Lists and arrays both implement IList, so byte[] fields and nested lists such as
            // arrayofArraysOfDoubles are compared element by element in order, recursing into
            // inner lists and maps. Strings do not implement IList, so they fall through to
            // Equals.
            if (a is System.Collections.IList && b is System.Collections.IList) {
                var la = (System.Collections.IList)a; var lb = (System.Collections.IList)b;
                if (la.Count != lb.Count) { return false; }
                // Position matters: [1,2] against [2,1] fails at index 0, even though both lists
                // hold the same elements.
                for (int i = 0; i < la.Count; i++) { if (!FieldEquals(la[i], lb[i])) { return false; } }
                return true; }
            // Boxed numbers, booleans and strings compare by value here. Nested records and
            // structs depend on their own Equals, and a class that does not override Equals
            // compares by reference.
            return a.Equals(b); }
    }
}
