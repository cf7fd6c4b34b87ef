/*
 * Stores one analytics event for allegiance chat as a mutable Avro specific record with
 * twenty-three fields, each behind a plain get/set property. Avro reads and writes it by position
 * through Get and Put, which mirror the schema's field order. Schema returns one statically parsed
 * schema shared by instances of the class. Positions 0 to 16 repeat the layout of the neighbouring
 * allegiance records, and 17 to 22 describe the chat itself. ToString puts a shared helper's text
 * in front of those six chat fields.
 */
namespace GameClient
{
	public class AllegianceChat : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Evaluated once during type initialization, and the field list fixes positions 0 to 22.
		/// Inserting a field here without renumbering Get and Put would shift every later case.
		/// room_size and allegiance_tier are ints, and the other chat fields are strings. None of
		/// the chat fields is nullable in the schema.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"AllegianceChat\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"room_type\",\"type\":\"string\"},{\"name\":\"room_size\",\"type\":\"int\"},{\"name\":\"allegiance_tier\",\"type\":\"int\"},{\"name\":\"message\",\"type\":\"string\"},{\"name\":\"error_code\",\"type\":\"string\"},{\"name\":\"msg_language\",\"type\":\"string\"}]}");
		/// <summary>
		/// Backing storage in schema order. With no explicit constructor, a new instance starts
		/// with null strings, zero numbers and false flags until each property is set.
		/// </summary>
		private string _user_id;
		private long _client_timestamp;
		private int _keep_level;
		private int _lord_level;
		private long _player_power;
		private int _player_vip_level;
		private bool _vip_active;
		private int _loc_x;
		private int _loc_y;
		private long _loc_k;
		/// <summary>
		/// leige_id and allegiance_id are the only schema fields that admit null.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private string _room_type;
		private int _room_size;
		private int _allegiance_tier;
		private string _message;
		private string _error_code;
		private string _msg_language;

		/// <summary>
		/// Returns the shared static schema rather than a per-instance one. Because the getter is
		/// virtual, a derived record can replace it.
		/// </summary>
		public virtual Avro.Schema Schema
		{
			get
			{
				return AllegianceChat._SCHEMA;
			}
		}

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

		public string room_type
		{
			get
			{
				return this._room_type;
			}
			set
			{
				this._room_type = value;
			}
		}

		/// <summary>
		/// Plain int with no range check, so any value, negative included, is stored as given.
		/// </summary>
		public int room_size
		{
			get
			{
				return this._room_size;
			}
			set
			{
				this._room_size = value;
			}
		}

		public int allegiance_tier
		{
			get
			{
				return this._allegiance_tier;
			}
			set
			{
				this._allegiance_tier = value;
			}
		}

		/// <summary>
		/// Held verbatim, with no length limit or filtering in this class. ToString prints it
		/// inside brackets.
		/// </summary>
		public string message
		{
			get
			{
				return this._message;
			}
			set
			{
				this._message = value;
			}
		}

		public string error_code
		{
			get
			{
				return this._error_code;
			}
			set
			{
				this._error_code = value;
			}
		}

		public string msg_language
		{
			get
			{
				return this._msg_language;
			}
			set
			{
				this._msg_language = value;
			}
		}

		/// <summary>
		/// Returns the value at a schema position, boxed for ints, longs and bools. Positions 17 to
		/// 22 reach the chat fields, and the case order must match the schema string.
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
				case 17: return this.room_type;
				case 18: return this.room_size;
				case 19: return this.allegiance_tier;
				case 20: return this.message;
				case 21: return this.error_code;
				case 22: return this.msg_language;
				// Out-of-range positions such as 23 or -1 raise AvroRuntimeException, and the
				// message includes the position.
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}

		/// <summary>
		/// Writes by schema position. String cases take null or a string. The int, long and bool
		/// cases unbox, so they throw on null or on a value boxed as another numeric type.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.user_id = (System.String)fieldValue; break;
				case 1: this.client_timestamp = (System.Int64)fieldValue; break;
				case 2: this.keep_level = (System.Int32)fieldValue; break;
				case 3: this.lord_level = (System.Int32)fieldValue; break;
				case 4: this.player_power = (System.Int64)fieldValue; break;
				case 5: this.player_vip_level = (System.Int32)fieldValue; break;
				case 6: this.vip_active = (System.Boolean)fieldValue; break;
				case 7: this.loc_x = (System.Int32)fieldValue; break;
				case 8: this.loc_y = (System.Int32)fieldValue; break;
				// Needs a boxed Int64, so a small number such as 3 must be passed as 3L or the
				// unboxing throws.
				case 9: this.loc_k = (System.Int64)fieldValue; break;
				case 10: this.leige_id = (System.String)fieldValue; break;
				case 11: this.allegiance_id = (System.String)fieldValue; break;
				case 12: this.dedupe_index = (System.Int32)fieldValue; break;
				case 13: this.sop_name = (System.String)fieldValue; break;
				case 14: this.data_version = (System.String)fieldValue; break;
				case 15: this.build_version = (System.String)fieldValue; break;
				case 16: this.EventName = (System.String)fieldValue; break;
				case 17: this.room_type = (System.String)fieldValue; break;
				// Put(18, 5) works because 5 boxes as Int32. Put(18, 5L) throws
				// InvalidCastException, since a boxed long cannot unbox to int.
				case 18: this.room_size = (System.Int32)fieldValue; break;
				case 19: this.allegiance_tier = (System.Int32)fieldValue; break;
				case 20: this.message = (System.String)fieldValue; break;
				case 21: this.error_code = (System.String)fieldValue; break;
				case 22: this.msg_language = (System.String)fieldValue; break;
				// Throws before any assignment, so a bad position leaves the record unchanged.
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

		/// <summary>
		/// Starts from AnalyticEventUtils.CommonDataToString(this) and then appends positions 17 to
		/// 22 only. Fields 0 to 16 appear only if that helper emits them.
		/// </summary>
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			// Each value is wrapped in brackets, so a null room_type and an empty one both print
			// as room_type=[].
			sb.AppendLine($"room_type=[{this.room_type}]\n");
			sb.AppendLine($"room_size=[{this.room_size}]\n");
			sb.AppendLine($"allegiance_tier=[{this.allegiance_tier}]\n");
			sb.AppendLine($"message=[{this.message}]\n");
			sb.AppendLine($"error_code=[{this.error_code}]\n");
			sb.AppendLine($"msg_language=[{this.msg_language}]\n");
			return sb.ToString();
		}
	}
}
