#pragma warning disable 1591

namespace GameClient
{
	using System.Collections.Generic;
	using System.Text;
	using Avro;
	using Avro.Specific;
	using GameShared;
	
	/// <summary>
	/// Carries an exit offer store event: the shared fields plus platform, ui_funnel_id and an
	/// optional map from string keys to long values, twenty fields in all (positions 0 to 19).
	/// </summary>
	public class ExitOfferStore : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once, when the type is first initialized, and shared by every instance; a
		/// malformed string would surface as a TypeInitializationException on first use of the
		/// class. The order of the fields here sets the indexes that Get and Put must match.
		/// </summary>
		public static Schema _SCHEMA = Schema.Parse(@"{""type"":""record"",""name"":""ExitOfferStore"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""platform"",""type"":""string""},{""name"":""ui_funnel_id"",""type"":[""string"",""null""]},{""name"":""offer_defs"",""type"":[""null"",{""type"":""map"",""values"":""long""}]}]}");
		/// <summary>
		/// These backing fields hold values only; nothing here checks them against the schema, so a
		/// null in a field the schema types as plain string is only found when the record is
		/// written.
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
		private string _platform;
		private string _ui_funnel_id;
		/// <summary>
		/// Null is allowed, since the schema union puts null first; otherwise the keys map to long
		/// values.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, long> _offer_defs;
		/// <summary>
		/// Returns the static schema, so every instance reports the same object; being virtual, a
		/// subclass could supply another one, but Get and Put would then have to match its field
		/// order.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return ExitOfferStore._SCHEMA;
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
		/// The schema tags this as timestamp-millis, but the property stores and returns the raw
		/// long with no conversion, so callers must supply milliseconds themselves.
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
		/// One of the two nullable string fields among the shared ones (the schema union is null
		/// then string), so null is a valid value here, unlike user_id or sop_name.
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

		public string platform
		{
			get
			{
				return this._platform;
			}
			set
			{
				this._platform = value;
			}
		}

		/// <summary>
		/// Nullable as well, but its union lists string before null, unlike leige_id; the union
		/// branch order belongs to the schema and should not be changed on only one side.
		/// </summary>
		public string ui_funnel_id
		{
			get
			{
				return this._ui_funnel_id;
			}
			set
			{
				this._ui_funnel_id = value;
			}
		}

		/// <summary>
		/// Hands out the live dictionary reference, so changes a caller makes after setting it show
		/// up in the record when it is written.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, long> offer_defs
		{
			get
			{
				return this._offer_defs;
			}
			set
			{
				this._offer_defs = value;
			}
		}

		/// <summary>
		/// Avro's writer calls this with each field position in schema order; value types come back
		/// boxed, so Get(1) returns a boxed long and Get(6) a boxed bool.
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
			case 17: return this.platform;
			case 18: return this.ui_funnel_id;
			case 19: return this.offer_defs;
			// Any position outside 0 to 19, for example 20 or a negative value, throws instead of
			// returning null, so a schema with an added field needs a matching case here.
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}

		/// <summary>
		/// Avro's reader calls this once per decoded field, using the same positions as Get. Each
		/// cast has to match the runtime type exactly, because unboxing does not convert between
		/// numeric types.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0: this.user_id = (string)fieldValue; break;
			// A boxed int passed for this position throws InvalidCastException, and a null throws
			// NullReferenceException, since it unboxes straight to long.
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
			case 17: this.platform = (string)fieldValue; break;
			case 18: this.ui_funnel_id = (string)fieldValue; break;
			// Accepts null or a Dictionary<string, long>; any other map type, even one holding the
			// same entries, fails this cast.
			case 19: this.offer_defs = (System.Collections.Generic.Dictionary<string, long>)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
	
		/// <summary>
		/// Builds a multi-line text dump for logs, not a serialized form; nothing reads it back.
		/// </summary>
		public override string ToString()
		{		
		  	StringBuilder sb = new StringBuilder();

            // The shared fields come first, through the ICommonEventData view of this record, so
            // every event's dump begins the same way.
            sb.Append(AnalyticEventUtils.CommonDataToString(this));

			// The format string ends in a newline and AppendLine adds another, so each entry here
			// is followed by an empty line.
			sb.AppendLine(string.Format("platform=[{0}]\n", platform));
			// The value printed under this label is ui_funnel_id; searching logs for that field
			// means searching for this label instead.
			sb.AppendLine(string.Format("offerbuytap_pairing_id=[{0}]\n", ui_funnel_id));
			// A null map prints an empty section rather than throwing; otherwise the dictionary's
			// own Stringify output follows the heading line.
			sb.AppendLine(string.Format("offer_defs\n{0}\n", offer_defs == null ? string.Empty : offer_defs.Stringify()));

            return sb.ToString();
		}
	}
}

namespace GameClient
{
	using System.Collections.Generic;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Carries an account binding event: the seventeen shared fields plus a required Facebook_ID
	/// string at position 17, eighteen in all.
	/// </summary>
	public class FacebookAcountBind : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Same shared prefix as the other records; the final field is a plain string with no null
		/// branch, so a null value fails only when the record is written, not when it is set.
		/// </summary>
		public static Schema _SCHEMA = Schema.Parse(@"{""type"":""record"",""name"":""FacebookAcountBind"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""Facebook_ID"",""type"":""string""}]}");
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
		/// Backing store for the one event field outside the shared prefix.
		/// </summary>
		private string _Facebook_ID;
		public virtual Schema Schema
		{
			get
			{
				return FacebookAcountBind._SCHEMA;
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

		public string Facebook_ID
		{
			get
			{
				return this._Facebook_ID;
			}
			set
			{
				this._Facebook_ID = value;
			}
		}

		/// <summary>
		/// Valid positions run from 0 to 17, so Get(18) throws "Bad index 18 in Get()" where the
		/// twenty-field exit offer record would still answer.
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
			case 17: return this.Facebook_ID;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}

		/// <summary>
		/// Mirrors Get position for position; a cast failure leaves earlier fields already set, so
		/// a partly filled record can remain after an exception.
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
			case 17: this.Facebook_ID = (string)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
	
		/// <summary>
		/// Shared dump first, then one labelled line for the ID.
		/// </summary>
		public override string ToString()
		{		
		  	StringBuilder sb = new StringBuilder();

            sb.Append(AnalyticEventUtils.CommonDataToString(this));

			// The label has a space before the equals sign, and the trailing newline together with
			// AppendLine leaves an empty line after it.
			sb.AppendLine(string.Format("Facebook_ID =[{0}]\n", Facebook_ID));

            return sb.ToString();
		}
	}
}

namespace GameClient
{
	using System.Collections.Generic;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Carries a failure report: the shared fields plus three error strings, an error code, a
	/// numeric status_code and two device strings, twenty-four fields (positions 0 to 23).
	/// </summary>
	public class FeedFailure : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// error_context, error_summary, device_type and device_os have no null branch, while
		/// error_details and error_code are unions with string first and null second; status_code
		/// is a plain int, so it always holds a number, 0 when unset.
		/// </summary>
		public static Schema _SCHEMA = Schema.Parse(@"{""type"":""record"",""name"":""FeedFailure"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""error_context"",""type"":""string""},{""name"":""error_summary"",""type"":""string""},{""name"":""error_details"",""type"":[""string"",""null""]},{""name"":""error_code"",""type"":[""string"",""null""]},{""name"":""status_code"",""type"":""int""},{""name"":""device_type"",""type"":""string""},{""name"":""device_os"",""type"":""string""}]}");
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
		private string _error_context;
		private string _error_summary;
		/// <summary>
		/// May be null, as the union in the schema allows.
		/// </summary>
		private string _error_details;
		private string _error_code;
		/// <summary>
		/// A value type, so an unset record reports 0 rather than a missing status.
		/// </summary>
		private int _status_code;
		private string _device_type;
		private string _device_os;
		public virtual Schema Schema
		{
			get
			{
				return FeedFailure._SCHEMA;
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

		public string error_context
		{
			get
			{
				return this._error_context;
			}
			set
			{
				this._error_context = value;
			}
		}

		public string error_summary
		{
			get
			{
				return this._error_summary;
			}
			set
			{
				this._error_summary = value;
			}
		}

		public string error_details
		{
			get
			{
				return this._error_details;
			}
			set
			{
				this._error_details = value;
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

		public int status_code
		{
			get
			{
				return this._status_code;
			}
			set
			{
				this._status_code = value;
			}
		}

		public string device_type
		{
			get
			{
				return this._device_type;
			}
			set
			{
				this._device_type = value;
			}
		}

		public string device_os
		{
			get
			{
				return this._device_os;
			}
			set
			{
				this._device_os = value;
			}
		}

		/// <summary>
		/// Positions 17 to 23 return the failure fields in schema order; Get(21) returns
		/// status_code boxed as int.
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
			case 17: return this.error_context;
			case 18: return this.error_summary;
			case 19: return this.error_details;
			case 20: return this.error_code;
			case 21: return this.status_code;
			case 22: return this.device_type;
			case 23: return this.device_os;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}

		/// <summary>
		/// Same contract as the other Put methods, with valid positions from 0 to 23.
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
			case 17: this.error_context = (string)fieldValue; break;
			case 18: this.error_summary = (string)fieldValue; break;
			case 19: this.error_details = (string)fieldValue; break;
			case 20: this.error_code = (string)fieldValue; break;
			// The value must be a boxed int; a boxed long or a null throws at this unboxing cast.
			case 21: this.status_code = (int)fieldValue; break;
			case 22: this.device_type = (string)fieldValue; break;
			case 23: this.device_os = (string)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
	
		/// <summary>
		/// The format strings here end without a newline, so unlike the other records there are no
		/// empty lines between entries.
		/// </summary>
		public override string ToString()
		{		
		  	StringBuilder sb = new StringBuilder();

            sb.Append(AnalyticEventUtils.CommonDataToString(this));

			sb.AppendLine(string.Format("error_context=[{0}]", error_context));
			sb.AppendLine(string.Format("error_summary=[{0}]", error_summary));
			// A null error_details prints as empty brackets, since string.Format renders a null
			// argument as an empty string.
			sb.AppendLine(string.Format("error_details=[{0}]", error_details));
			sb.AppendLine(string.Format("error_code=[{0}]", error_code));
			sb.AppendLine(string.Format("status_code=[{0}]", status_code));
			sb.AppendLine(string.Format("device_type=[{0}]", device_type));
			sb.AppendLine(string.Format("device_os=[{0}]", device_os));

            return sb.ToString();
		}
	}
}

namespace GameClient
{
	using System.Collections.Generic;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Carries an account binding event shaped exactly like FacebookAcountBind: the shared fields
	/// plus one required string, Game_Center_ID, at position 17.
	/// </summary>
	public class GameCenterAccountBind : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Apart from the record name and the final field name, the field list matches the
		/// FacebookAcountBind schema, so the two records hold the same data under different names.
		/// </summary>
		public static Schema _SCHEMA = Schema.Parse(@"{""type"":""record"",""name"":""GameCenterAccountBind"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""Game_Center_ID"",""type"":""string""}]}");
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
		/// The one event field outside the shared prefix; the schema types it as plain string, so
		/// it must be set before writing.
		/// </summary>
		private string _Game_Center_ID;
		public virtual Schema Schema
		{
			get
			{
				return GameCenterAccountBind._SCHEMA;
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

		public string Game_Center_ID
		{
			get
			{
				return this._Game_Center_ID;
			}
			set
			{
				this._Game_Center_ID = value;
			}
		}

		/// <summary>
		/// Valid positions run from 0 to 17; any other index throws AvroRuntimeException with the
		/// index in the message.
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
			case 17: return this.Game_Center_ID;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}

		/// <summary>
		/// Position 17 takes a string; a null here is accepted by the cast, because strings are
		/// references, but the schema has no null branch for it.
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
			case 17: this.Game_Center_ID = (string)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
	
		/// <summary>
		/// Shared dump first, then the ID line.
		/// </summary>
		public override string ToString()
		{		
		  	StringBuilder sb = new StringBuilder();

            sb.Append(AnalyticEventUtils.CommonDataToString(this));

			// As in the Facebook record, the label has a space before the equals sign and is
			// followed by an empty line.
			sb.AppendLine(string.Format("Game_Center_ID =[{0}]\n", Game_Center_ID));

            return sb.ToString();
		}
	}
}
#pragma warning restore 1591
