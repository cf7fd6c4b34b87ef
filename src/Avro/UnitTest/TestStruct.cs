/*
 * Defines TestStruct, a value-type Avro record holding a position, a transform and a complex
 * object. It carries its schema, a sample Default value, field-wise equality and the positional
 * Get and Put that Avro's specific reader and writer call. Get and Put number fields in the order
 * the schema lists them.
 */
using System;
using Avro;
using Avro.IO;
using Avro.Specific;

namespace Avro.UnitTest
{
	/// <summary>
	/// As a struct it is copied on each assignment or boxing, so Put changes only the instance it
	/// is called on; a value boxed as ISpecificRecord keeps the changes made through the interface.
	/// </summary>
	public struct TestStruct : ISpecificRecord
	{
		public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"TestStruct\",\"namespace\":\"Avro.UnitTest\""+
		",\"fields\":[{\"name\":\"m_position\",\"type\":{\"type\":\"record\",\"name\":\"Vector2Int\",\"namespace\":\"Avro.UnitTe"+
		"st\",\"fields\":[{\"name\":\"x\",\"type\":\"int\"},{\"name\":\"y\",\"type\":\"int\"}],\"struct\":\"\"}},{\"name\":\"m_"+
		"transform\",\"type\":{\"type\":\"record\",\"name\":\"SimTransform\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"n"+
		"ame\":\"position\",\"type\":\"Vector2Int\"},{\"name\":\"orient\",\"type\":\"Vector2Int\"},{\"name\":\"highResPosition"+
		"\",\"type\":\"Vector2Int\"}],\"struct\":\"\"}},{\"name\":\"m_complexObject\",\"type\":{\"type\":\"record\",\"name\":\"Te"+
		"stComplexObject\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"testValue\",\"default\":\"42\",\"type\":\"int"+
		"\"},{\"name\":\"testString\",\"default\":\"just a cool objecty guy\",\"type\":[\"null\",\"string\"]}]}}],\"struct\":\""+
		"\"}");
       public Vector2Int m_position;
       public SimTransform m_transform;
       public TestComplexObject m_complexObject;

		public Schema Schema => _SCHEMA;

        /// <summary>
        /// Builds a fresh value on each access, starting from new TestStruct() so fields not set
        /// here keep their defaults. For example, m_transform.position becomes (30, 50) and
        /// highResPosition is computed from it by SimTransform.ConvertCellToHighResInCenter, so
        /// position must be set first.
        /// </summary>
        public static TestStruct Default
        {
            get
            {
                TestStruct returnVal = new TestStruct();
                returnVal.m_position.x = 20;
                returnVal.m_position.y = 40;
                returnVal.m_transform.position.x = 30;
                returnVal.m_transform.position.y = 50;
                returnVal.m_transform.highResPosition = SimTransform.ConvertCellToHighResInCenter(returnVal.m_transform.position);
                returnVal.m_transform.orient.x = 60;
                returnVal.m_transform.orient.y = 70;
                returnVal.m_complexObject = new TestComplexObject
                {
                    testString = "structParent",
                    testValue = 6
                };
                return returnVal;
            }
        }

        /// <summary>
        /// Any other type, null included, goes to ValueType.Equals, which returns false for it. Two
        /// TestStruct values are equal when all three fields match: m_position is compared with
        /// Vector2Int's != operator, the other two fields with their own Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TestStruct)) return base.Equals(obj);

            TestStruct that = (TestStruct)obj;
            if (this.m_position != that.m_position) return false;
            if (!this.m_transform.Equals (that.m_transform)) return false;
            if (!this.m_complexObject.Equals (that.m_complexObject)) return false;
            return true;

        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("m_position[{0}], m_transform[{1}], m_complexObject[{2}]", m_position, m_transform, m_complexObject);
        }

        public object Get(int fieldPos)
        {
           switch (fieldPos)
           {
           case 0: return this.m_position;
           case 1: return this.m_transform;
           case 2: return this.m_complexObject;
           default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
           };
        }

        /// <summary>
        /// Positions match Get and the schema. An index outside 0 to 2 throws AvroRuntimeException,
        /// and a value of the wrong type fails the cast.
        /// </summary>
        public void Put(int fieldPos, object fieldValue)
        {
           switch (fieldPos)
           {
           case 0: this.m_position = (Vector2Int)fieldValue; break;
           case 1: this.m_transform = (SimTransform)fieldValue; break;
           case 2: this.m_complexObject = (TestComplexObject)fieldValue; break;
           default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
           }
        }

		public bool ShouldSerializeSchema()
		{
			return false;
		}

	}
}
