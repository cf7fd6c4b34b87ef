/*
 * Holds one troop-or-trap dismissal analytics event as an Avro specific record, which the Avro
 * library reads and fills by field position. The static schema lists 21 fields. Get and Put switch
 * on the same indices 0 to 20 in that order. The typed properties only pass values through to
 * private backing fields, so a value set through a property or through Put can be read back either
 * way. ToString joins the shared event text from AnalyticEventUtils with the four
 * dismissal-specific fields.
 */
using System;
using System.Text;
using Avro;
using Avro.Specific;

namespace GameClient
{
	public class TroopTrapDismiss : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once when the class is first used, and shared by every instance. The order of
		/// fields in this JSON is the contract for Get and Put, so adding, removing or reordering a
		/// field means renumbering both switches to match. leige_id and allegiance_id are unions
		/// with null, so they are the only strings the schema lets be null. dismissed_type is an
		/// enum whose symbols are healthy, traps and wounded.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"TroopTrapDismiss\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"dismissed_defname\",\"type\":\"string\"},{\"name\":\"dismissed_count\",\"type\":\"int\"},{\"name\":\"dismissed_type\",\"type\":{\"type\":\"enum\",\"name\":\"DismissedType\",\"namespace\":\"GameClient\",\"symbols\":[\"healthy\",\"traps\",\"wounded\"]}},{\"name\":\"total_held\",\"type\":\"int\"}]}");
		/// <summary>
		/// Backing fields follow schema order. Positions 0 to 16 are the common event fields, laid
		/// out the same as in TroopTrapTrainingStart, and positions 17 to 20 are the dismissal
		/// details.
		/// </summary>
		private string _user_id;
		/// <summary>
		/// The schema labels this long as timestamp-millis, so it is expected to hold milliseconds.
		/// </summary>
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
		/// This field and allegiance_id are the only nullable fields in the schema, so null is a
		/// legal value for them.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private string _dismissed_defname;
		private int _dismissed_count;
		/// <summary>
		/// Set from the Avro enum at position 19, one of healthy, traps or wounded.
		/// </summary>
		private GameClient.DismissedType _dismissed_type;
		private int _total_held;
		/// <summary>
		/// Returns the shared static schema rather than a per-instance one, so every instance
		/// reports the same object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return TroopTrapDismiss._SCHEMA;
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
		public string dismissed_defname
		{
			get
			{
				return this._dismissed_defname;
			}
			set
			{
				this._dismissed_defname = value;
			}
		}
		public int dismissed_count
		{
			get
			{
				return this._dismissed_count;
			}
			set
			{
				this._dismissed_count = value;
			}
		}
		public GameClient.DismissedType dismissed_type
		{
			get
			{
				return this._dismissed_type;
			}
			set
			{
				this._dismissed_type = value;
			}
		}
		public int total_held
		{
			get
			{
				return this._total_held;
			}
			set
			{
				this._total_held = value;
			}
		}
		/// <summary>
		/// Returns the field at a schema position and boxes value types. For example, Get(18)
		/// yields dismissed_count as a boxed int. Get(21), or any negative index, throws
		/// AvroRuntimeException with the message "Bad index 21 in Get()".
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
			case 17: return this.dismissed_defname;
			case 18: return this.dismissed_count;
			case 19: return this.dismissed_type;
			case 20: return this.total_held;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Stores a value by schema position using direct casts, so the boxed type must match
		/// exactly. Put(1, 5) with a boxed int throws InvalidCastException, because unboxing to
		/// Int64 needs a boxed long. Passing null for any int, long or bool field throws
		/// NullReferenceException. An index outside 0 to 20 throws AvroRuntimeException.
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
			case 9: this.loc_k = (System.Int64)fieldValue; break;
			case 10: this.leige_id = (System.String)fieldValue; break;
			case 11: this.allegiance_id = (System.String)fieldValue; break;
			case 12: this.dedupe_index = (System.Int32)fieldValue; break;
			case 13: this.sop_name = (System.String)fieldValue; break;
			case 14: this.data_version = (System.String)fieldValue; break;
			case 15: this.build_version = (System.String)fieldValue; break;
			case 16: this.EventName = (System.String)fieldValue; break;
			case 17: this.dismissed_defname = (System.String)fieldValue; break;
			case 18: this.dismissed_count = (System.Int32)fieldValue; break;
			case 19: this.dismissed_type = (GameClient.DismissedType)fieldValue; break;
			case 20: this.total_held = (System.Int32)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Builds readable text by putting the common-field text from AnalyticEventUtils first and
		/// then writing each dismissal field as name=[value] on its own line. This is for display
		/// only and plays no part in Avro encoding.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder  = new StringBuilder();
			builder.Append(AnalyticEventUtils.CommonDataToString(this));
			builder.AppendFormat("dismissed_defname=[{0}]\n", this.dismissed_defname);
			builder.AppendFormat("dismissed_count=[{0}]\n", this.dismissed_count);
			builder.AppendFormat("dismissed_type=[{0}]\n", this.dismissed_type);
			builder.AppendFormat("total_held=[{0}]\n", this.total_held);
			return builder.ToString();
		}
	}
}
