/*
 * Avro specific-record class whose embedded schema has three fields: two strings and a long, with
 * the second string carrying a default value. The Avro runtime reads and writes instances through
 * Get and Put by field position. The schema default lets a reader using this schema fill m_field2
 * when the written data lacks that field.
 */
using System;
using Avro;
using Avro.Specific;
namespace Avro.UnitTest
{
	public class SchemaEvolution_AddField_string : ISpecificRecord
	{
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""SchemaEvolution_AddField_string"",""namespace"":""Avro.UnitTest"",""fields"":[{""name"":""m_field1"",""type"":""string""},{""name"":""m_field2"",""default"":""I'm a default value"",""type"":""string""},{""name"":""m_field3"",""type"":""long""}]}");
		private string _m_field1;
		private string _m_field2;
		private long _m_field3;
		public virtual Schema Schema
		{
			get
			{
				return SchemaEvolution_AddField_string._SCHEMA;
			}
		}
		public string m_field1
		{
			get
			{
				return this._m_field1;
			}
			set
			{
				this._m_field1 = value;
			}
		}
		public string m_field2
		{
			get
			{
				return this._m_field2;
			}
			set
			{
				this._m_field2 = value;
			}
		}
		public long m_field3
		{
			get
			{
				return this._m_field3;
			}
			set
			{
				this._m_field3 = value;
			}
		}
		/// <summary>
		/// Positions follow the field order in _SCHEMA: 0 is m_field1, 1 is m_field2 and 2 is
		/// m_field3; any other index throws.
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0:
				return this.m_field1;
			case 1:
				return this.m_field2;
			case 2:
				return this.m_field3;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0:
				this.m_field1 = (System.String)fieldValue;
				break;
			case 1:
				this.m_field2 = (System.String)fieldValue;
				break;
			case 2:
				// Unboxing needs a boxed long; a boxed int or a null throws here.
				this.m_field3 = (System.Int64)fieldValue;
				break;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
	}
}
