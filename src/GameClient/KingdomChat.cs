/*
 * Carries one chat event as an Avro specific record. The schema parsed into _SCHEMA lists 22
 * fields, and each field is backed by a private field and a public property. Get and Put translate
 * schema positions 0 to 21 into those properties, so Avro's specific reader and writer can fill
 * and read the object by index. Positions 0 to 16 match the leading fields of the other event
 * records in this namespace, and positions 17 to 21 hold the chat-specific values. ToString starts
 * with the text from AnalyticEventUtils.CommonDataToString and then appends only those five
 * chat-specific fields.
 */
using Avro;
using Avro.Specific;

namespace GameClient{
	public  class KingdomChat : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once, at type initialization, and shared by all instances. The order of the
		/// fields array gives each field its position number, so reordering it without reordering
		/// the cases in Get and Put would make the two disagree. Only leige_id and allegiance_id
		/// are unions with null; every other string field has no null branch in the schema.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""KingdomChat"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""message"",""type"":""string""},{""name"":""allegiance_tier"",""type"":""int""},{""name"":""allegiance_followers"",""type"":""int""},{""name"":""error_code"",""type"":""string""},{""name"":""msg_language"",""type"":""string""}]}");
		/// <summary>
		/// Until set through a property or Put, string fields hold null, numeric fields hold zero
		/// and vip_active holds false.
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
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private string _message;
		private int _allegiance_tier;
		private int _allegiance_followers;
		private string _error_code;
		private string _msg_language;
		/// <summary>
		/// Returns the static schema, so every instance reports the same Schema object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return KingdomChat._SCHEMA;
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
		/// <summary>
		/// The schema tags this long with timestamp-millis, but the property stores whatever count
		/// the caller gives and converts nothing.
		/// </summary>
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
		/// <summary>
		/// Declared in the schema as a null-or-string union, so null is a legal value for this
		/// field and for allegiance_id.
		/// </summary>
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
		public int allegiance_followers
		{
			get
			{
				return this._allegiance_followers;
			}
			set
			{
				this._allegiance_followers = value;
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
		/// Each case returns the property at that schema position and boxes value types, so Get(6)
		/// returns vip_active as a boxed bool and Get(17) returns message. Any index outside 0 to
		/// 21, such as 22 or -1, reaches the default branch.
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0:
				return this.user_id;
			case 1:
				return this.client_timestamp;
			case 2:
				return this.keep_level;
			case 3:
				return this.lord_level;
			case 4:
				return this.player_power;
			case 5:
				return this.player_vip_level;
			case 6:
				return this.vip_active;
			case 7:
				return this.loc_x;
			case 8:
				return this.loc_y;
			case 9:
				return this.loc_k;
			case 10:
				return this.leige_id;
			case 11:
				return this.allegiance_id;
			case 12:
				return this.dedupe_index;
			case 13:
				return this.sop_name;
			case 14:
				return this.data_version;
			case 15:
				return this.build_version;
			case 16:
				return this.EventName;
			case 17:
				return this.message;
			case 18:
				return this.allegiance_tier;
			case 19:
				return this.allegiance_followers;
			case 20:
				return this.error_code;
			case 21:
				return this.msg_language;
			default:
				// The message names the index and the method, for example Bad index 22 in Get().
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Each cast is an unboxing conversion, so the boxed type must match the field exactly.
		/// Put(2, 5L) throws InvalidCastException because a boxed long cannot unbox to int, and
		/// Put(6, null) throws NullReferenceException, while the string cases accept null.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0:
				this.user_id = (string)fieldValue;
				break;
			case 1:
				this.client_timestamp = (long)fieldValue;
				break;
			case 2:
				this.keep_level = (int)fieldValue;
				break;
			case 3:
				this.lord_level = (int)fieldValue;
				break;
			case 4:
				this.player_power = (long)fieldValue;
				break;
			case 5:
				this.player_vip_level = (int)fieldValue;
				break;
			case 6:
				this.vip_active = (bool)fieldValue;
				break;
			case 7:
				this.loc_x = (int)fieldValue;
				break;
			case 8:
				this.loc_y = (int)fieldValue;
				break;
			case 9:
				this.loc_k = (long)fieldValue;
				break;
			case 10:
				this.leige_id = (string)fieldValue;
				break;
			case 11:
				this.allegiance_id = (string)fieldValue;
				break;
			case 12:
				this.dedupe_index = (int)fieldValue;
				break;
			case 13:
				this.sop_name = (string)fieldValue;
				break;
			case 14:
				this.data_version = (string)fieldValue;
				break;
			case 15:
				this.build_version = (string)fieldValue;
				break;
			case 16:
				this.EventName = (string)fieldValue;
				break;
			case 17:
				this.message = (string)fieldValue;
				break;
			case 18:
				this.allegiance_tier = (int)fieldValue;
				break;
			case 19:
				this.allegiance_followers = (int)fieldValue;
				break;
			case 20:
				this.error_code = (string)fieldValue;
				break;
			case 21:
				this.msg_language = (string)fieldValue;
				break;
			default:
				// Indexes outside 0 to 21 are rejected here, with the same message pattern as Get
				// but naming Put().
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		/// <summary>
		/// Produces a readable dump rather than an Avro encoding; Get, Put and Schema play no part
		/// in it.
		/// </summary>
		public override string ToString(){
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append(AnalyticEventUtils.CommonDataToString(this));

			// The format string ends in \n and AppendLine then adds Environment.NewLine, so each
			// chat field is followed by two line breaks. A null message prints as message=[]
			// because string.Format renders null arguments as empty text.
			sb.AppendLine(string.Format("message=[{0}]\n", message));

			sb.AppendLine(string.Format("allegiance_tier=[{0}]\n", allegiance_tier));

			sb.AppendLine(string.Format("allegiance_followers=[{0}]\n", allegiance_followers));

			sb.AppendLine(string.Format("error_code=[{0}]\n", error_code));

			sb.AppendLine(string.Format("msg_language=[{0}]\n", msg_language));

			return sb.ToString();
		}
	}
}
