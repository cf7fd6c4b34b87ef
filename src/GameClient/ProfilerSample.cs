/*
 * Holds one profiler measurement as an Avro record: named properties store the values, and the
 * Avro library reaches them through the positional Get and Put methods. The index order in both
 * switch statements follows the field order in the parsed schema, so a serializer walking the
 * schema maps field N to case N. The class has no logic of its own. It is a plain container that
 * the caller fills before serialization, or that a reader fills field by field through Put.
 * ToString gives a multi-line text dump for logging.
 */
namespace GameClient
{
	public class ProfilerSample : Avro.Specific.ISpecificRecord, IAnalyticEvent
	{
		#region Schema
		/// <summary>
		/// Parsed once when the class is first used, and shared by every instance. A malformed
		/// schema string would surface as a TypeInitializationException on first access rather than
		/// at the call site. The twelve fields listed here, in order, define indexes 0 to 11 used
		/// by Get and Put.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"ProfilerSample\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"session_start_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"type\",\"type\":[\"null\",\"string\"]},{\"name\":\"source\",\"type\":[\"null\",\"string\"]},{\"name\":\"name\",\"type\":[\"null\",\"string\"]},{\"name\":\"samples\",\"type\":[\"null\",\"int\"]},{\"name\":\"total_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"max_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"connection_type\",\"type\":{\"type\":\"enum\",\"name\":\"ConnectionType\",\"namespace\":\"GameClient\",\"symbols\":[\"none\",\"carrier\",\"local\"]}},{\"name\":\"launch_type\",\"type\":{\"type\":\"enum\",\"name\":\"LaunchType\",\"namespace\":\"GameClient\",\"symbols\":[\"Normal\",\"Install\",\"Update\"]}}]}");
		/// <summary>
		/// Reads the static field on each call, so all instances report the same schema object.
		/// </summary>
		public virtual Avro.Schema Schema
		{
			get
			{
				return ProfilerSample._SCHEMA;
			}
		}
		#endregion
		#region Properties
		private string _user_id;
		public string user_id
		{
			get
			{
				return this._user_id;
			}
			set
			{
				this._user_id = value;
			}
		}
		private long _client_timestamp;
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
		private string _EventName;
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
		private long _session_start_time;
		public long session_start_time
		{
			get
			{
				return this._session_start_time;
			}
			set
			{
				this._session_start_time = value;
			}
		}
		private string _type;
		public string type
		{
			get
			{
				return this._type;
			}
			set
			{
				this._type = value;
			}
		}
		private string _source;
		public string source
		{
			get
			{
				return this._source;
			}
			set
			{
				this._source = value;
			}
		}
		private string _name;
		public string name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}
		/// <summary>
		/// The schema declares this as a union of null and int, so it is nullable here, while the
		/// other numeric fields are plain non-nullable longs.
		/// </summary>
		private System.Nullable<int> _samples;
		public System.Nullable<int> samples
		{
			get
			{
				return this._samples;
			}
			set
			{
				this._samples = value;
			}
		}
		private long _total_time;
		public long total_time
		{
			get
			{
				return this._total_time;
			}
			set
			{
				this._total_time = value;
			}
		}
		private long _max_time;
		public long max_time
		{
			get
			{
				return this._max_time;
			}
			set
			{
				this._max_time = value;
			}
		}
		/// <summary>
		/// Enum-typed fields: the schema's symbol lists give the enum values their order.
		/// </summary>
		private global::GameClient.ConnectionType _connection_type;
		public global::GameClient.ConnectionType connection_type
		{
			get
			{
				return this._connection_type;
			}
			set
			{
				this._connection_type = value;
			}
		}
		private global::GameClient.LaunchType _launch_type;
		public global::GameClient.LaunchType launch_type
		{
			get
			{
				return this._launch_type;
			}
			set
			{
				this._launch_type = value;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Returns the field at a schema position as an object, so value types are boxed; for
		/// example, Get(1) yields a boxed long.
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
				case 0: return this.user_id;
				case 1: return this.client_timestamp;
				case 2: return this.EventName;
				case 3: return this.session_start_time;
				case 4: return this.type;
				case 5: return this.source;
				case 6: return this.name;
				// A samples value with no value boxes to a plain null, which matches the null
				// branch of its union.
				case 7: return this.samples;
				case 8: return this.total_time;
				case 9: return this.max_time;
				case 10: return this.connection_type;
				case 11: return this.launch_type;
				// Any position outside 0 to 11, including negative ones, throws rather than
				// returning null.
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Stores a value at a schema position. Each cast requires the boxed runtime type to match
		/// the property exactly.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.user_id = (System.String)fieldValue; break;
				// For example, passing a boxed int here throws InvalidCastException, because
				// unboxing needs a long. Passing null throws as well, because long is not
				// nullable.
				case 1: this.client_timestamp = (System.Int64)fieldValue; break;
				case 2: this.EventName = (System.String)fieldValue; break;
				case 3: this.session_start_time = (System.Int64)fieldValue; break;
				case 4: this.type = (System.String)fieldValue; break;
				case 5: this.source = (System.String)fieldValue; break;
				case 6: this.name = (System.String)fieldValue; break;
				// Accepts either null or a boxed int; null leaves samples without a value.
				case 7: this.samples = (System.Nullable<System.Int32>)fieldValue; break;
				case 8: this.total_time = (System.Int64)fieldValue; break;
				case 9: this.max_time = (System.Int64)fieldValue; break;
				case 10: this.connection_type = (global::GameClient.ConnectionType)fieldValue; break;
				case 11: this.launch_type = (global::GameClient.LaunchType)fieldValue; break;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		/// <summary>
		/// Builds one "Label=[value]" line per field, each ending in "\n"; null strings and an
		/// empty samples value appear as empty brackets.
		/// </summary>
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendFormat("UserID[{0}]\n", user_id == null ? string.Empty : user_id);
			sb.AppendFormat("ClientDatime=[{0}]\n", client_timestamp);
			sb.AppendFormat("SessionStartTime=[{0}]\n", session_start_time);
			sb.AppendFormat("Type=[{0}]\n", type);
			sb.AppendFormat("Source=[{0}]\n", source);
			sb.AppendFormat("Name=[{0}]\n", name);
			// Enums in the lines below print their symbol names, such as "carrier".
			sb.AppendFormat("Samples=[{0}]\n", samples);
			sb.AppendFormat("TotalTime=[{0}]\n", total_time);
			sb.AppendFormat("MaxTime=[{0}]\n", max_time);
			sb.AppendFormat("ConnectionType=[{0}]\n", connection_type);
			sb.AppendFormat("LaunchType=[{0}]\n", launch_type);
			return sb.ToString();
		}
		#endregion
	}
}
