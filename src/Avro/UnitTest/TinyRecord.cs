/*
 * Defines TinyRecord, an Avro record with one long field, m_value, exposed through a property over
 * a private backing field. Get and Put address it as position 0, and equality and hashing both use
 * only m_value.
 */
using System;
using Avro;
using Avro.IO;
using Avro.Specific;

namespace Avro.UnitTest
{
	public class TinyRecord : ISpecificRecord
	{
		public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"TinyRecord\",\"namespace\":\"Avro.UnitTest\""+
		",\"fields\":[{\"name\":\"m_value\",\"type\":\"long\"}]}");
       private long _m_value;

		public virtual Schema Schema => _SCHEMA;

       public long m_value
       {
         get
         {
           return this._m_value;
         }
         set
         {
           this._m_value = value;
         }
       }

        public virtual object Get(int fieldPos)
        {
           switch (fieldPos)
           {
           case 0: return this.m_value;
           default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
           };
        }

        public virtual void Put(int fieldPos, object fieldValue)
        {
           switch (fieldPos)
           {
           // The unbox needs exactly a boxed long: a boxed int such as 5 throws
           // InvalidCastException even though the value fits.
           case 0: this.m_value = (long)fieldValue; break;
           default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
           }
        }

		public bool ShouldSerializeSchema()
		{
			return false;
		}

        public override string ToString()
        {
            return string.Format("Value: {0}", m_value);
        }

        public override bool Equals(object obj)
        {
            // Other types, null included, fall back to reference equality and so compare false.
            if (!(obj is TinyRecord)) return base.Equals(obj);

            TinyRecord that = (TinyRecord)obj;
            return this.m_value == that.m_value;
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }
	}
}
