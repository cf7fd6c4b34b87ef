/*
 * Holds the Avro schema for the TestSerializationObject record, in its own part of the partial
 * class. The schema is one JSON string, parsed once when the class is first used and stored in the
 * static _SCHEMA field. Its fields cover primitives, arrays, maps, nested records, unions with
 * null, empty collections, a nullable map and records several levels deep, so a single record
 * exercises most shapes the serializers handle.
 */
using Avro;
using Avro.IO;
using Avro.Specific;


namespace Avro.UnitTest
{
	public partial class TestSerializationObject : ISpecificRecord
	{
		   /// <summary>
		   /// Named types are defined at their first use and referenced by name after that.
		   /// TestComplexObject is defined inside arrayOfComplexObjects and reused by
		   /// int32KeyDictionaryTest, complexObject and variantSizeMap. TestStruct, Vector2Int,
		   /// LongerTestObject and TinyRecord are reused the same way, so reordering fields can
		   /// move a reference ahead of its definition and make Parse fail. Parse runs in the
		   /// static initializer, so such a failure appears as a TypeInitializationException on
		   /// first use of the class. Vector2Int, SimTransform and TestStruct carry a struct
		   /// attribute with an empty value, and the TestStruct part matches TestStruct._SCHEMA.
		   /// </summary>
		   public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"TestSerializationObject\",\"namespace\""+
		":\"Avro.UnitTest\",\"fields\":[{\"name\":\"int32Test\",\"type\":\"int\"},{\"name\":\"stringTest\",\"type\":\"string\"},{"+
		"\"name\":\"boolTest\",\"type\":\"boolean\"},{\"name\":\"longTest\",\"type\":\"long\"},{\"name\":\"arrayOfIntsTest\",\""+
		"type\":{\"type\":\"array\",\"items\":\"int\"}},{\"name\":\"arrayOfComplexObjects\",\"type\":{\"type\":\"array\",\"items\""+
		":{\"type\":\"record\",\"name\":\"TestComplexObject\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"testValue"+
		"\",\"default\":\"42\",\"type\":\"int\"},{\"name\":\"testString\",\"default\":\"just a cool objecty guy\",\"type\":[\""+
		"null\",\"string\"]}]}}},{\"name\":\"arrayOfStrings\",\"type\":{\"type\":\"array\",\"items\":\"string\"}},{\"name\":"+
		"\"arrayOfUTF8BytesTest\",\"type\":\"bytes\"},{\"name\":\"arrayOfBytesTest\",\"type\":\"bytes\"},{\"name\":\"intListTes"+
		"t\",\"type\":{\"type\":\"array\",\"items\":\"int\"}},{\"name\":\"int32KeyDictionaryTest\",\"type\":{\"type\":\"map\",\"val"+
		"ues\":\"TestComplexObject\"}},{\"name\":\"complexObject\",\"type\":\"TestComplexObject\"},{\"name\":\"arrayofArraysOfDou"+
		"bles\",\"type\":{\"type\":\"array\",\"items\":{\"type\":\"array\",\"items\":\"double\"}}},{\"name\":\"complexNestedTypeC"+
		"heck\",\"type\":{\"type\":\"map\",\"values\":{\"type\":\"array\",\"items\":{\"type\":\"record\",\"name\":\"TestNestedObje"+
		"ct\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"nestedMap\",\"type\":{\"type\":\"map\",\"values\":{\"type\""+
		":\"map\",\"values\":\"int\"}}},{\"name\":\"nestedArray\",\"type\":{\"type\":\"array\",\"items\":{\"type\":\"map\",\"valu"+
		"es\":\"boolean\"}}}]}}}},{\"name\":\"structTest\",\"type\":{\"type\":\"record\",\"name\":\"TestStruct\",\"namespace\":\""+
		"Avro.UnitTest\",\"fields\":[{\"name\":\"m_position\",\"type\":{\"type\":\"record\",\"name\":\"Vector2Int\",\"namespace\""+
		":\"Avro.UnitTest\",\"fields\":[{\"name\":\"x\",\"type\":\"int\"},{\"name\":\"y\",\"type\":\"int\"}],\"struct\":\"\"}},{"+
		"\"name\":\"m_transform\",\"type\":{\"type\":\"record\",\"name\":\"SimTransform\",\"namespace\":\"Avro.UnitTest\",\"fiel"+
		"ds\":[{\"name\":\"position\",\"type\":\"Vector2Int\"},{\"name\":\"orient\",\"type\":\"Vector2Int\"},{\"name\":\"highRes"+
		"Position\",\"type\":\"Vector2Int\"}],\"struct\":\"\"}},{\"name\":\"m_complexObject\",\"type\":\"TestComplexObject\"}],"+
		"\"struct\":\"\"}},{\"name\":\"arrayStructTest\",\"type\":{\"type\":\"array\",\"items\":\"TestStruct\"}},{\"name\":\"map"+
		"StructTest\",\"type\":{\"type\":\"map\",\"values\":\"TestStruct\"}},{\"name\":\"tinyRecordTest\",\"type\":{\"type\":\"r"+
		"ecord\",\"name\":\"TinyRecord\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_value\",\"type\":\"long\"}]}},"+
		"{\"name\":\"zeroLengthMap\",\"type\":{\"type\":\"map\",\"values\":\"int\"}},{\"name\":\"zeroLengthArray\",\"type\":{\"ty"+
		"pe\":\"array\",\"items\":\"string\"}},{\"name\":\"nullMap\",\"type\":[\"null\",{\"type\":\"map\",\"values\":\"int\"}]},"+
		"{\"name\":\"someNullsArray\",\"type\":{\"type\":\"array\",\"items\":[\"null\",\"string\"]}},{\"name\":\"variantSizeArr"+
		"ay\",\"type\":{\"type\":\"array\",\"items\":[\"null\",\"TestComplexObject\",{\"type\":\"record\",\"name\":\"LongerTestO"+
		"bject\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"firstInt\",\"type\":\"int\"},{\"name\":\"secondInt\",\""+
		"type\":\"int\"},{\"name\":\"thirdInt\",\"type\":\"int\"},{\"name\":\"stringValue\",\"type\":[\"null\",\"string\"]}]}]}}"+
		",{\"name\":\"variantSizeMap\",\"type\":{\"type\":\"map\",\"values\":[\"null\",\"TestComplexObject\",\"LongerTestObject"+
		"\"]}},{\"name\":\"mapOfSimpleArrays\",\"type\":{\"type\":\"map\",\"values\":{\"type\":\"array\",\"items\":\"double\"}}}"+
		",{\"name\":\"nestedTinyRecordTest\",\"type\":{\"type\":\"record\",\"name\":\"NestedTinyRecord\",\"namespace\":\"Avro.Un"+
		"itTest\",\"fields\":[{\"name\":\"m_recordOneDeep\",\"type\":{\"type\":\"record\",\"name\":\"SecondNestedTinyRecord\",\""+
		"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_recordTwoDeep\",\"type\":\"TinyRecord\"}]}}]}}]}");
	}
}
