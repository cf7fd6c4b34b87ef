/*
 * Holds one analytics record for an account-reset prompt, with layout fixed by the Avro schema in
 * _SCHEMA. It has the seventeen common fields shared with the other event records, followed by
 * panel_name, bound_status and reset_account_answer. Avro reads and writes the record through Get
 * and Put at zero-based positions 0 to 19, which must follow the schema's field order. The
 * properties store values without checks. ToString appends the three extra fields after the text
 * from AnalyticEventUtils.CommonDataToString.
 */
using System.Text;
using Avro;
using Avro.Specific;
 
namespace GameClient {
	public class ResetAccount : ISpecificRecord, IAnalyticEvent, ICommonEventData {
		/// <summary>
		/// Parsed once on first use of the class and shared by all instances. Its 20 fields
		/// correspond one to one, in order, with the cases in Get and Put. The only nullable fields
		/// are the leige_id and allegiance_id unions.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"ResetAccount\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"panel_name\",\"type\":\"string\"},{\"name\":\"bound_status\",\"type\":\"boolean\"},{\"name\":\"reset_account_answer\",\"type\":\"boolean\"}]}");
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
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		/// <summary>
		/// panel_name is a plain string in the schema, not a union. A null value here is not a
		/// valid value for that schema, even though the property accepts null.
		/// </summary>
		private string _panel_name;
		/// <summary>
		/// Both trailing flags are plain Avro booleans, so they cannot be null and default to false
		/// until set.
		/// </summary>
		private bool _bound_status;
		private bool _reset_account_answer;
		/// <summary>
		/// ISpecificRecord requires this property. It returns the shared static schema unless a
		/// subclass overrides it.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return ResetAccount._SCHEMA;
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
		public string panel_name
		{
			get
			{
				return this._panel_name;
			}
			set
			{
				this._panel_name = value;
			}
		}
		public bool bound_status
		{
			get
			{
				return this._bound_status;
			}
			set
			{
				this._bound_status = value;
			}
		}
		public bool reset_account_answer
		{
			get
			{
				return this._reset_account_answer;
			}
			set
			{
				this._reset_account_answer = value;
			}
		}
		/// <summary>
		/// Returns the value at a schema position, with value types boxed; for example, fieldPos 19
		/// yields reset_account_answer as a boxed bool. Any index outside 0 to 19 throws
		/// AvroRuntimeException with the index in its message.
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
			case 17: return this.panel_name;
			case 18: return this.bound_status;
			case 19: return this.reset_account_answer;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Assigns by exact-type casts: each value must already have the target type. Null is
		/// accepted at the string positions (0, 10, 11, 13 to 17) but throws at any value-type
		/// position, such as 18 or 19. Likewise, a boxed long at an int position such as 2 throws
		/// InvalidCastException.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0: this.user_id = (string)fieldValue; break;
			case 1: this.client_timestamp = (long)fieldValue; break;
			case 2: this.keep_level = (int)fieldValue; break;
			case 3: this.lord_level = (int)fieldValue; break;
			case 4: this.player_power = (long)fieldValue; break;
			case 5: this.player_vip_level = (int)fieldValue; break;
			case 6: this.vip_active = (bool)fieldValue; break;
			case 7: this.loc_x = (int)fieldValue; break;
			case 8: this.loc_y = (int)fieldValue; break;
			case 9: this.loc_k = (long)fieldValue; break;
			case 10: this.leige_id = (string)fieldValue; break;
			case 11: this.allegiance_id = (string)fieldValue; break;
			case 12: this.dedupe_index = (int)fieldValue; break;
			case 13: this.sop_name = (string)fieldValue; break;
			case 14: this.data_version = (string)fieldValue; break;
			case 15: this.build_version = (string)fieldValue; break;
			case 16: this.EventName = (string)fieldValue; break;
			case 17: this.panel_name = (string)fieldValue; break;
			case 18: this.bound_status = (bool)fieldValue; break;
			case 19: this.reset_account_answer = (bool)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		/// <summary>
		/// AppendFormat writes a bool as "True" or "False", so a line reads for example
		/// "bound_status=[True]". A null panel_name prints as "panel_name=[]".
		/// </summary>
		public override string ToString() {
			StringBuilder result = new StringBuilder();
			result.Append(AnalyticEventUtils.CommonDataToString(this));
			result.AppendFormat("panel_name=[{0}]\n", panel_name);
			result.AppendFormat("bound_status=[{0}]\n", bound_status);
			result.AppendFormat("reset_account_answer=[{0}]\n", reset_account_answer);
			
			return result.ToString();
		}
	}
}
