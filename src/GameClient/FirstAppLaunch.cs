/*
 * Avro specific record for the first-app-launch analytics event, with four fields. Serializers
 * read and write it by field position through Get and Put, and they take the record layout from
 * the shared static schema that the Schema property returns.
 */
using System;
using System.Text;
using Avro;
using Avro.Specific;

namespace GameClient
{
	public class FirstAppLaunch : ISpecificRecord, IAnalyticEvent
	{
		/// <summary>
		/// The schema is parsed once, when the class is first used. Its field order (EventName,
		/// dedupe_index, client_timestamp, device_id) fixes the positions 0 to 3 that Get and Put
		/// use.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""FirstAppLaunch"",""namespace"":""GameClient"",""fields"":[{""name"":""EventName"",""type"":""string""},{""name"":""dedupe_index"",""type"":""int""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""device_id"",""type"":""string""}]}");
		private string _EventName;
		private int _dedupe_index;
		private long _client_timestamp;
		private string _device_id;
		public virtual Schema Schema
		{
			get
			{
				return FirstAppLaunch._SCHEMA;
			}
		}
		public string EventName
		{
			get
			{
				return this._EventName;
			}
			set
			{
				this._EventName = value;
			}
		}
		public int dedupe_index
		{
			get
			{
				return this._dedupe_index;
			}
			set
			{
				this._dedupe_index = value;
			}
		}
		public long client_timestamp
		{
			get
			{
				return this._client_timestamp;
			}
			set
			{
				this._client_timestamp = value;
			}
		}
		public string device_id
		{
			get
			{
				return this._device_id;
			}
			set
			{
				this._device_id = value;
			}
		}
        public FirstAppLaunch()
		{
		}
		/// <summary>
		/// Positions follow the schema's field order; any index outside 0 to 3 throws
		/// AvroRuntimeException.
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
				case 0: return this.EventName;
				case 1: return this.dedupe_index;
				case 2: return this.client_timestamp;
				case 3: return this.device_id;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Each value is unboxed to its exact type, so a boxed long passed for position 1 throws
		/// InvalidCastException instead of being narrowed to int.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.EventName = (System.String)fieldValue; break;
				case 1: this.dedupe_index = (System.Int32)fieldValue; break;
				case 2: this.client_timestamp = (System.Int64)fieldValue; break;
				case 3: this.device_id = (System.String)fieldValue; break;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Only device_id is included in the text; the other three fields do not appear.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append( String.Format( "device_id=[{0}]\n", this.device_id ) );
			return builder.ToString();
		}
	}
}
