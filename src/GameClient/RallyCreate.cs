/*
 * Records the creation of a rally as an Avro record of forty fields. These combine player state,
 * map location, build and data versions, and the march's destination, troops, timing, buffs and
 * stamina. The Avro library moves data in and out through Get and Put by field index, and those
 * indexes, 0 to 39, follow the field order in the parsed schema string. The class also implements
 * the common-event and common-march interfaces, which lets ToString hand the record to two shared
 * AnalyticEventUtils formatters before adding the two rally-only fields. The class does no
 * validation or computation; whatever the caller sets is what gets serialized.
 */
namespace GameClient
{
	public class RallyCreate : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData, ICommonMarchEventData
	{
		#region Schema
		/// <summary>
		/// Parsed once on first use of the class and shared by all instances; a parse error would
		/// appear as a TypeInitializationException. Union types with "null" become nullable C#
		/// members, string unions stay plain strings, and the map type becomes a string-keyed
		/// dictionary of ints.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"RallyCreate\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"march_iid\",\"type\":\"string\"},{\"name\":\"destination_x\",\"type\":\"int\"},{\"name\":\"destination_y\",\"type\":\"int\"},{\"name\":\"destination_defname\",\"type\":[\"null\",\"string\"]},{\"name\":\"sop_shield\",\"type\":[\"null\",\"long\"],\"logicalType\":\"timestamp-millis\"},{\"name\":\"march_distance\",\"type\":\"float\"},{\"name\":\"march_speed\",\"type\":\"float\"},{\"name\":\"march_type\",\"type\":\"string\"},{\"name\":\"destination_iid\",\"type\":[\"null\",\"string\"]},{\"name\":\"destination_level\",\"type\":\"int\"},{\"name\":\"destination_keep_level\",\"type\":[\"null\",\"int\"]},{\"name\":\"group_allegiance\",\"type\":[\"null\",\"string\"]},{\"name\":\"march_capacity\",\"type\":\"int\"},{\"name\":\"marching_total\",\"type\":\"int\"},{\"name\":\"marching_troops\",\"type\":{\"type\":\"map\",\"values\":\"int\"}},{\"name\":\"march_start_ts\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"march_end_ts\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"buff_marching_speed\",\"type\":\"float\"},{\"name\":\"buff_marching_capacity\",\"type\":\"float\"},{\"name\":\"stamina_consumed\",\"type\":\"long\"},{\"name\":\"stamina_available\",\"type\":\"long\"},{\"name\":\"rally_slots\",\"type\":\"long\"},{\"name\":\"rally_delay\",\"type\":\"long\"}]}");
		/// <summary>
		/// Every instance returns the same static schema object, so the field order seen by a
		/// writer is identical across records.
		/// </summary>
		public virtual Avro.Schema Schema
		{
			get
			{
				return RallyCreate._SCHEMA;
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
		private int _keep_level;
		public int keep_level
		{
			get
			{
				return this._keep_level;
			}
			set
			{
				this._keep_level = value;
			}
		}
		private int _lord_level;
		public int lord_level
		{
			get
			{
				return this._lord_level;
			}
			set
			{
				this._lord_level = value;
			}
		}
		private long _player_power;
		public long player_power
		{
			get
			{
				return this._player_power;
			}
			set
			{
				this._player_power = value;
			}
		}
		private int _player_vip_level;
		public int player_vip_level
		{
			get
			{
				return this._player_vip_level;
			}
			set
			{
				this._player_vip_level = value;
			}
		}
		private bool _vip_active;
		public bool vip_active
		{
			get
			{
				return this._vip_active;
			}
			set
			{
				this._vip_active = value;
			}
		}
		private int _loc_x;
		public int loc_x
		{
			get
			{
				return this._loc_x;
			}
			set
			{
				this._loc_x = value;
			}
		}
		private int _loc_y;
		public int loc_y
		{
			get
			{
				return this._loc_y;
			}
			set
			{
				this._loc_y = value;
			}
		}
		private long _loc_k;
		public long loc_k
		{
			get
			{
				return this._loc_k;
			}
			set
			{
				this._loc_k = value;
			}
		}
		/// <summary>
		/// Both this and allegiance_id are unions with null in the schema, so null is an expected
		/// value here, unlike for the non-union string fields.
		/// </summary>
		private string _leige_id;
		public string leige_id
		{
			get
			{
				return this._leige_id;
			}
			set
			{
				this._leige_id = value;
			}
		}
		private string _allegiance_id;
		public string allegiance_id
		{
			get
			{
				return this._allegiance_id;
			}
			set
			{
				this._allegiance_id = value;
			}
		}
		private int _dedupe_index;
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
		private string _sop_name;
		public string sop_name
		{
			get
			{
				return this._sop_name;
			}
			set
			{
				this._sop_name = value;
			}
		}
		private string _data_version;
		public string data_version
		{
			get
			{
				return this._data_version;
			}
			set
			{
				this._data_version = value;
			}
		}
		private string _build_version;
		public string build_version
		{
			get
			{
				return this._build_version;
			}
			set
			{
				this._build_version = value;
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
		private string _march_iid;
		public string march_iid
		{
			get
			{
				return this._march_iid;
			}
			set
			{
				this._march_iid = value;
			}
		}
		private int _destination_x;
		public int destination_x
		{
			get
			{
				return this._destination_x;
			}
			set
			{
				this._destination_x = value;
			}
		}
		private int _destination_y;
		public int destination_y
		{
			get
			{
				return this._destination_y;
			}
			set
			{
				this._destination_y = value;
			}
		}
		private string _destination_defname;
		public string destination_defname
		{
			get
			{
				return this._destination_defname;
			}
			set
			{
				this._destination_defname = value;
			}
		}
		/// <summary>
		/// A union of null and long; a missing value is carried as null instead of zero.
		/// </summary>
		private System.Nullable<long> _sop_shield;
		public System.Nullable<long> sop_shield
		{
			get
			{
				return this._sop_shield;
			}
			set
			{
				this._sop_shield = value;
			}
		}
		/// <summary>
		/// Float fields map to System.Single, and Put rejects a boxed double for them.
		/// </summary>
		private float _march_distance;
		public float march_distance
		{
			get
			{
				return this._march_distance;
			}
			set
			{
				this._march_distance = value;
			}
		}
		private float _march_speed;
		public float march_speed
		{
			get
			{
				return this._march_speed;
			}
			set
			{
				this._march_speed = value;
			}
		}
		private string _march_type;
		public string march_type
		{
			get
			{
				return this._march_type;
			}
			set
			{
				this._march_type = value;
			}
		}
		private string _destination_iid;
		public string destination_iid
		{
			get
			{
				return this._destination_iid;
			}
			set
			{
				this._destination_iid = value;
			}
		}
		private int _destination_level;
		public int destination_level
		{
			get
			{
				return this._destination_level;
			}
			set
			{
				this._destination_level = value;
			}
		}
		/// <summary>
		/// This nullable int sits beside the non-nullable destination_level, so only the keep level
		/// of a destination can be absent.
		/// </summary>
		private System.Nullable<int> _destination_keep_level;
		public System.Nullable<int> destination_keep_level
		{
			get
			{
				return this._destination_keep_level;
			}
			set
			{
				this._destination_keep_level = value;
			}
		}
		private string _group_allegiance;
		public string group_allegiance
		{
			get
			{
				return this._group_allegiance;
			}
			set
			{
				this._group_allegiance = value;
			}
		}
		private int _march_capacity;
		public int march_capacity
		{
			get
			{
				return this._march_capacity;
			}
			set
			{
				this._march_capacity = value;
			}
		}
		private int _marching_total;
		public int marching_total
		{
			get
			{
				return this._marching_total;
			}
			set
			{
				this._marching_total = value;
			}
		}
		/// <summary>
		/// The schema's map of int values; keys are strings, as Avro maps require.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, int> _marching_troops;
		public System.Collections.Generic.Dictionary<string, int> marching_troops
		{
			get
			{
				return this._marching_troops;
			}
			set
			{
				this._marching_troops = value;
			}
		}
		/// <summary>
		/// Stored and returned as a raw long; this class applies no timestamp conversion to it or
		/// to march_end_ts.
		/// </summary>
		private long _march_start_ts;
		public long march_start_ts
		{
			get
			{
				return this._march_start_ts;
			}
			set
			{
				this._march_start_ts = value;
			}
		}
		private long _march_end_ts;
		public long march_end_ts
		{
			get
			{
				return this._march_end_ts;
			}
			set
			{
				this._march_end_ts = value;
			}
		}
		private float _buff_marching_speed;
		public float buff_marching_speed
		{
			get
			{
				return this._buff_marching_speed;
			}
			set
			{
				this._buff_marching_speed = value;
			}
		}
		private float _buff_marching_capacity;
		public float buff_marching_capacity
		{
			get
			{
				return this._buff_marching_capacity;
			}
			set
			{
				this._buff_marching_capacity = value;
			}
		}
		private long _stamina_consumed;
		public long stamina_consumed
		{
			get
			{
				return this._stamina_consumed;
			}
			set
			{
				this._stamina_consumed = value;
			}
		}
		private long _stamina_available;
		public long stamina_available
		{
			get
			{
				return this._stamina_available;
			}
			set
			{
				this._stamina_available = value;
			}
		}
		private long _rally_slots;
		public long rally_slots
		{
			get
			{
				return this._rally_slots;
			}
			set
			{
				this._rally_slots = value;
			}
		}
		private long _rally_delay;
		public long rally_delay
		{
			get
			{
				return this._rally_delay;
			}
			set
			{
				this._rally_delay = value;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Returns the field at a schema position as an object, boxing value types. The 40 cases
		/// must stay in schema order for a writer to emit fields correctly.
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
				case 0: return this.user_id;
				case 1: return this.client_timestamp;
				case 2: return this.keep_level;
				case 3: return this.lord_level;
				case 4: return this.player_power;
				case 5: return this.player_vip_level;
				// A bool comes back boxed, so callers must unbox it as bool, not as int.
				case 6: return this.vip_active;
				case 7: return this.loc_x;
				case 8: return this.loc_y;
				case 9: return this.loc_k;
				case 10: return this.leige_id;
				case 11: return this.allegiance_id;
				case 12: return this.dedupe_index;
				case 13: return this.sop_name;
				case 14: return this.data_version;
				case 15: return this.build_version;
				case 16: return this.EventName;
				case 17: return this.march_iid;
				case 18: return this.destination_x;
				case 19: return this.destination_y;
				case 20: return this.destination_defname;
				// Both nullable fields, here and at index 27, box to a plain null when they have
				// no value.
				case 21: return this.sop_shield;
				case 22: return this.march_distance;
				case 23: return this.march_speed;
				case 24: return this.march_type;
				case 25: return this.destination_iid;
				case 26: return this.destination_level;
				case 27: return this.destination_keep_level;
				case 28: return this.group_allegiance;
				case 29: return this.march_capacity;
				case 30: return this.marching_total;
				// Returns the dictionary reference itself, so changes made through the result
				// change this record.
				case 31: return this.marching_troops;
				case 32: return this.march_start_ts;
				case 33: return this.march_end_ts;
				case 34: return this.buff_marching_speed;
				case 35: return this.buff_marching_capacity;
				case 36: return this.stamina_consumed;
				case 37: return this.stamina_available;
				case 38: return this.rally_slots;
				case 39: return this.rally_delay;
				// Positions outside 0 to 39 throw, so a schema with more fields than this switch
				// fails on the first extra index.
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Assigns a value read by position. Each cast needs the boxed value to be exactly the
		/// property's type, or a nullable of it where the property is nullable.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.user_id = (System.String)fieldValue; break;
				// For example, a boxed int passed at index 1 throws InvalidCastException, and null
				// throws because long is not nullable.
				case 1: this.client_timestamp = (System.Int64)fieldValue; break;
				case 2: this.keep_level = (System.Int32)fieldValue; break;
				case 3: this.lord_level = (System.Int32)fieldValue; break;
				case 4: this.player_power = (System.Int64)fieldValue; break;
				case 5: this.player_vip_level = (System.Int32)fieldValue; break;
				// Only a boxed bool is accepted here; a boxed 0 or 1 fails the cast.
				case 6: this.vip_active = (System.Boolean)fieldValue; break;
				case 7: this.loc_x = (System.Int32)fieldValue; break;
				case 8: this.loc_y = (System.Int32)fieldValue; break;
				case 9: this.loc_k = (System.Int64)fieldValue; break;
				case 10: this.leige_id = (System.String)fieldValue; break;
				case 11: this.allegiance_id = (System.String)fieldValue; break;
				case 12: this.dedupe_index = (System.Int32)fieldValue; break;
				case 13: this.sop_name = (System.String)fieldValue; break;
				case 14: this.data_version = (System.String)fieldValue; break;
				case 15: this.build_version = (System.String)fieldValue; break;
				case 16: this.EventName = (System.String)fieldValue; break;
				case 17: this.march_iid = (System.String)fieldValue; break;
				case 18: this.destination_x = (System.Int32)fieldValue; break;
				case 19: this.destination_y = (System.Int32)fieldValue; break;
				case 20: this.destination_defname = (System.String)fieldValue; break;
				// Accepts null or a boxed long. A boxed int such as 5 throws, while 5L stores 5.
				case 21: this.sop_shield = (System.Nullable<System.Int64>)fieldValue; break;
				case 22: this.march_distance = (System.Single)fieldValue; break;
				case 23: this.march_speed = (System.Single)fieldValue; break;
				case 24: this.march_type = (System.String)fieldValue; break;
				case 25: this.destination_iid = (System.String)fieldValue; break;
				case 26: this.destination_level = (System.Int32)fieldValue; break;
				case 27: this.destination_keep_level = (System.Nullable<System.Int32>)fieldValue; break;
				case 28: this.group_allegiance = (System.String)fieldValue; break;
				case 29: this.march_capacity = (System.Int32)fieldValue; break;
				case 30: this.marching_total = (System.Int32)fieldValue; break;
				// The value must be a Dictionary<string, int> instance itself; another IDictionary
				// implementation fails the cast. The reference is stored without copying.
				case 31: this.marching_troops = (System.Collections.Generic.Dictionary<System.String, System.Int32>)fieldValue; break;
				case 32: this.march_start_ts = (System.Int64)fieldValue; break;
				case 33: this.march_end_ts = (System.Int64)fieldValue; break;
				case 34: this.buff_marching_speed = (System.Single)fieldValue; break;
				case 35: this.buff_marching_capacity = (System.Single)fieldValue; break;
				case 36: this.stamina_consumed = (System.Int64)fieldValue; break;
				case 37: this.stamina_available = (System.Int64)fieldValue; break;
				case 38: this.rally_slots = (System.Int64)fieldValue; break;
				case 39: this.rally_delay = (System.Int64)fieldValue; break;
				// Negative or too-large positions throw instead of being ignored.
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		/// <summary>
		/// Combines the shared formatter output with the rally-only lines, each written as
		/// "name=[value]" and ended with "\n".
		/// </summary>
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			// The common-data text comes first, then the march text, so the two rally-only fields
			// always end the dump.
			sb.Append(global::AnalyticEventUtils.CommonDataToString(this));
			sb.Append(global::AnalyticEventUtils.CommonMarchDataToString(this));
			// Only the fields that the two interfaces do not cover are written here, which keeps
			// them from appearing twice.
			sb.AppendFormat("rally_slots=[{0}]\n", rally_slots);
			sb.AppendFormat("rally_delay=[{0}]\n", rally_delay);
			return sb.ToString();
		}
		#endregion
	}
}
