/*
 * Holds one profile region's sample count and times as an Avro record; ProfilerReport's entries
 * array carries these. ProfilerReport's schema repeats this field list, so both must change
 * together. Get and Put address fields by schema position 0 to 4.
 */
namespace GameClient
{
	/// <summary>
	/// Avro specific record: one profile region's timings inside a ProfilerReport. Get and Put index
	/// the fields in schema order.
	/// </summary>
	public class ProfilerReportEntry : Avro.Specific.ISpecificRecord
	{
		/// <summary>
		/// source and name are null-or-string unions, so either may be null; samples is a 32-bit
		/// int, while total_time and max_time are 64-bit longs.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"ProfilerReportEntry\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"source\",\"type\":[\"null\",\"string\"]},{\"name\":\"name\",\"type\":[\"null\",\"string\"]},{\"name\":\"samples\",\"type\":\"int\"},{\"name\":\"total_time\",\"type\":\"long\"},{\"name\":\"max_time\",\"type\":\"long\"}]}");

		public virtual Avro.Schema Schema
		{
			get { return ProfilerReportEntry._SCHEMA; }
		}

		public string source { get; set; }
		public string name { get; set; }
		public int samples { get; set; }
		public long total_time { get; set; }
		public long max_time { get; set; }

		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
				case 0: return this.source;
				case 1: return this.name;
				case 2: return this.samples;
				case 3: return this.total_time;
				case 4: return this.max_time;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}

		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.source = (System.String)fieldValue; break;
				case 1: this.name = (System.String)fieldValue; break;
				// Unboxing needs exactly a boxed Int32; a boxed long here throws
				// InvalidCastException.
				case 2: this.samples = (System.Int32)fieldValue; break;
				case 3: this.total_time = (System.Int64)fieldValue; break;
				case 4: this.max_time = (System.Int64)fieldValue; break;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
	}
}
