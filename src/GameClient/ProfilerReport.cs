/*
 * Holds one profiler report as an Avro record whose schema nests ProfilerReportEntry records in
 * its entries array. A serializer reads fields through Schema and Get, and a deserializer fills
 * them through Put, each addressing a field by its position in the schema. The switch cases, the
 * properties and the JSON field list must therefore stay in the same order.
 */
using System.Collections.Generic;

namespace GameClient
{
	/// <summary>
	/// Avro specific record: the timings of a session's profile regions sent as one event (the
	/// report form of ProfilerSample). Get and Put index the fields in schema order.
	/// </summary>
	public class ProfilerReport : Avro.Specific.ISpecificRecord, IAnalyticEvent
	{
		/// <summary>
		/// Parsed once, when the type initializes. The nested ProfilerReportEntry definition must
		/// match that class's own schema. The enum symbols must match ConnectionType and LaunchType
		/// in order, since Avro writes an enum as its symbol index.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"ProfilerReport\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"session_start_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"connection_type\",\"type\":{\"type\":\"enum\",\"name\":\"ConnectionType\",\"namespace\":\"GameClient\",\"symbols\":[\"none\",\"carrier\",\"local\"]}},{\"name\":\"launch_type\",\"type\":{\"type\":\"enum\",\"name\":\"LaunchType\",\"namespace\":\"GameClient\",\"symbols\":[\"Normal\",\"Install\",\"Update\"]}},{\"name\":\"type\",\"type\":[\"null\",\"string\"]},{\"name\":\"entries\",\"type\":{\"type\":\"array\",\"items\":{\"type\":\"record\",\"name\":\"ProfilerReportEntry\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"source\",\"type\":[\"null\",\"string\"]},{\"name\":\"name\",\"type\":[\"null\",\"string\"]},{\"name\":\"samples\",\"type\":\"int\"},{\"name\":\"total_time\",\"type\":\"long\"},{\"name\":\"max_time\",\"type\":\"long\"}]}}}]}");

		public virtual Avro.Schema Schema
		{
			get { return ProfilerReport._SCHEMA; }
		}

		public string user_id { get; set; }
		public long client_timestamp { get; set; }
		public string EventName { get; set; }
		public long session_start_time { get; set; }
		public ConnectionType connection_type { get; set; }
		public LaunchType launch_type { get; set; }
		public string type { get; set; }
		public IList<ProfilerReportEntry> entries { get; set; }

		/// <summary>
		/// Returns each field boxed; an index outside 0 to 7, such as 8 or -1, throws
		/// AvroRuntimeException.
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
				case 0: return this.user_id;
				case 1: return this.client_timestamp;
				case 2: return this.EventName;
				case 3: return this.session_start_time;
				case 4: return this.connection_type;
				case 5: return this.launch_type;
				case 6: return this.type;
				case 7: return this.entries;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}

		/// <summary>
		/// The casts unbox, so fieldValue must have the exact type: a boxed int at position 1
		/// throws InvalidCastException, and a null at position 1 or 3 throws
		/// NullReferenceException.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.user_id = (System.String)fieldValue; break;
				case 1: this.client_timestamp = (System.Int64)fieldValue; break;
				case 2: this.EventName = (System.String)fieldValue; break;
				case 3: this.session_start_time = (System.Int64)fieldValue; break;
				case 4: this.connection_type = (ConnectionType)fieldValue; break;
				case 5: this.launch_type = (LaunchType)fieldValue; break;
				// type is a null-or-string union, so null is a valid value here.
				case 6: this.type = (System.String)fieldValue; break;
				case 7: this.entries = (IList<ProfilerReportEntry>)fieldValue; break;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
	}
}
