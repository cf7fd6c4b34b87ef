/*
 * Defines three Avro specific-record event types, EnterGame, EnterGameMode and EnterInterstitial,
 * that the Avro specific reader and writer fill and read through the ISpecificRecord Get and Put
 * methods. Each class parses its record schema once into a static field, keeps each field in a
 * private backing field behind a plain property, and maps schema field positions to those
 * properties in two switch statements. The three schemas share the same seventeen leading fields,
 * user_id through EventName, at positions 0 to 16, so those positions mean the same thing in every
 * class. Each class then adds its own trailing fields. Its ToString starts with the text from
 * AnalyticEventUtils.CommonDataToString and appends only those trailing fields.
 */
namespace GameClient
{
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Record with 29 fields: the shared block at positions 0 to 16, then twelve device fields at
	/// 17 to 28. The schema's field order, the Get cases and the Put cases must stay aligned;
	/// adding or reordering a field means changing all three together.
	/// </summary>
	public class EnterGame : Avro.Specific.ISpecificRecord, ICommonEventData, IAnalyticEvent
	{
		/// <summary>
		/// Parsed once when the type initializes and returned by every instance's Schema property,
		/// so all instances share one schema object. A malformed JSON literal here would make the
		/// first use of the type throw a type-initialization error. Only leige_id and allegiance_id
		/// are null unions; every other string field is a plain string in the schema.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""EnterGame"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""idfa"",""type"":""string""},{""name"":""idfv"",""type"":""string""},{""name"":""android_adid"",""type"":""string""},{""name"":""client_build"",""type"":""string""},{""name"":""device_type"",""type"":""string""},{""name"":""client_timezone"",""type"":""string""},{""name"":""device_culture"",""type"":""string""},{""name"":""app_language"",""type"":""string""},{""name"":""device_os"",""type"":""string""},{""name"":""apple_model"",""type"":""string""},{""name"":""android_model"",""type"":""string""},{""name"":""push_notifications"",""type"":""boolean""}]}");
		/// <summary>
		/// Backing fields start at the CLR defaults until set: strings null, numbers zero, booleans
		/// false. A freshly constructed record therefore carries nulls in fields the schema
		/// declares as non-null strings.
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
		private string _idfa;
		private string _idfv;
		private string _android_adid;
		private string _client_build;
		private string _device_type;
		private string _client_timezone;
		private string _device_culture;
		private string _app_language;
		private string _device_os;
		private string _apple_model;
		private string _android_model;
		private bool _push_notifications;
		/// <summary>
		/// Virtual so a subclass could supply another schema, but here it always returns the static
		/// _SCHEMA parsed above.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return EnterGame._SCHEMA;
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
		public string idfa
		{
			get
			{
				return this._idfa;
			}
			set
			{
				this._idfa = value;
			}
		}
		public string idfv
		{
			get
			{
				return this._idfv;
			}
			set
			{
				this._idfv = value;
			}
		}
		public string android_adid
		{
			get
			{
				return this._android_adid;
			}
			set
			{
				this._android_adid = value;
			}
		}
		public string client_build
		{
			get
			{
				return this._client_build;
			}
			set
			{
				this._client_build = value;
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
		public string client_timezone
		{
			get
			{
				return this._client_timezone;
			}
			set
			{
				this._client_timezone = value;
			}
		}
		public string device_culture
		{
			get
			{
				return this._device_culture;
			}
			set
			{
				this._device_culture = value;
			}
		}
		public string app_language
		{
			get
			{
				return this._app_language;
			}
			set
			{
				this._app_language = value;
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
		public string apple_model
		{
			get
			{
				return this._apple_model;
			}
			set
			{
				this._apple_model = value;
			}
		}
		public string android_model
		{
			get
			{
				return this._android_model;
			}
			set
			{
				this._android_model = value;
			}
		}
		public bool push_notifications
		{
			get
			{
				return this._push_notifications;
			}
			set
			{
				this._push_notifications = value;
			}
		}
		/// <summary>
		/// Returns the value at a schema field position. Value-type fields come back boxed, for
		/// example position 1 yields a boxed Int64. Nullable string fields may return null. Any
		/// position outside 0 to 28 throws AvroRuntimeException with the index in the message, e.g.
		/// Get(29) reports "Bad index 29 in Get()".
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0:
				// Cases 0 to 16 are the shared block and use the same positions in EnterGameMode
				// and EnterInterstitial.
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
			// Positions 17 to 28 are specific to this record and follow the schema order exactly,
			// idfa first and push_notifications last.
			case 17:
				return this.idfa;
			case 18:
				return this.idfv;
			case 19:
				return this.android_adid;
			case 20:
				return this.client_build;
			case 21:
				return this.device_type;
			case 22:
				return this.client_timezone;
			case 23:
				return this.device_culture;
			case 24:
				return this.app_language;
			case 25:
				return this.device_os;
			case 26:
				return this.apple_model;
			case 27:
				return this.android_model;
			case 28:
				return this.push_notifications;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Stores a value at a schema field position by casting to the exact CLR type. Unboxing
		/// requires the boxed type to match. Put(2, 5) sets keep_level to 5, but Put(1, 5) throws
		/// InvalidCastException because 5 is a boxed Int32, not an Int64. A null value is accepted
		/// by the string cases but throws for int, long and bool cases.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0:
				this.user_id = (System.String)fieldValue;
				break;
			case 1:
				this.client_timestamp = (System.Int64)fieldValue;
				break;
			case 2:
				this.keep_level = (System.Int32)fieldValue;
				break;
			case 3:
				this.lord_level = (System.Int32)fieldValue;
				break;
			case 4:
				this.player_power = (System.Int64)fieldValue;
				break;
			case 5:
				this.player_vip_level = (System.Int32)fieldValue;
				break;
			case 6:
				this.vip_active = (System.Boolean)fieldValue;
				break;
			case 7:
				this.loc_x = (System.Int32)fieldValue;
				break;
			case 8:
				this.loc_y = (System.Int32)fieldValue;
				break;
			case 9:
				this.loc_k = (System.Int64)fieldValue;
				break;
			case 10:
				// leige_id and allegiance_id are null-first unions in the schema, so a null
				// fieldValue here is a legal decoded value and the cast passes it through.
				this.leige_id = (System.String)fieldValue;
				break;
			case 11:
				this.allegiance_id = (System.String)fieldValue;
				break;
			case 12:
				this.dedupe_index = (System.Int32)fieldValue;
				break;
			case 13:
				this.sop_name = (System.String)fieldValue;
				break;
			case 14:
				this.data_version = (System.String)fieldValue;
				break;
			case 15:
				this.build_version = (System.String)fieldValue;
				break;
			case 16:
				this.EventName = (System.String)fieldValue;
				break;
			case 17:
				this.idfa = (System.String)fieldValue;
				break;
			case 18:
				this.idfv = (System.String)fieldValue;
				break;
			case 19:
				this.android_adid = (System.String)fieldValue;
				break;
			case 20:
				this.client_build = (System.String)fieldValue;
				break;
			case 21:
				this.device_type = (System.String)fieldValue;
				break;
			case 22:
				this.client_timezone = (System.String)fieldValue;
				break;
			case 23:
				this.device_culture = (System.String)fieldValue;
				break;
			case 24:
				this.app_language = (System.String)fieldValue;
				break;
			case 25:
				this.device_os = (System.String)fieldValue;
				break;
			case 26:
				this.apple_model = (System.String)fieldValue;
				break;
			case 27:
				this.android_model = (System.String)fieldValue;
				break;
			case 28:
				// Must be a boxed Boolean. A boxed integer such as 1 fails the cast.
				this.push_notifications = (System.Boolean)fieldValue;
				break;
			default:
				// An out-of-range position throws instead of being ignored, so a schema with more
				// fields than these cases fails loudly.
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// Builds a multi-line description: first the shared-field text from the helper, then one
		/// "name=[value]" line per device field, each ending in "\n". String.Format prints a null
		/// string as empty brackets and booleans as True or False. Note that android_model is
		/// printed before apple_model, the reverse of the schema order.
		/// </summary>
		public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(AnalyticEventUtils.CommonDataToString(this));
		sb.Append(String.Format("idfa=[{0}]\n", idfa));
		sb.Append(String.Format("idfv=[{0}]\n", idfv));
		sb.Append(String.Format("android_adid=[{0}]\n", android_adid));
		sb.Append(String.Format("client_build=[{0}]\n", client_build));
		sb.Append(String.Format("device_type=[{0}]\n", device_type));
		sb.Append(String.Format("client_timezone=[{0}]\n", client_timezone));
		sb.Append(String.Format("device_culture=[{0}]\n", device_culture));
		sb.Append(String.Format("app_language=[{0}]\n", app_language));
		sb.Append(String.Format("device_os=[{0}]\n", device_os));
		sb.Append(String.Format("android_model=[{0}]\n", android_model));
		sb.Append(String.Format("apple_model=[{0}]\n", apple_model));
		sb.Append(String.Format("push_notifications=[{0}]\n", push_notifications));
		return sb.ToString();
	}
}
}
namespace GameClient
{
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Record with 18 fields: the same shared block at positions 0 to 16 plus scene_type at 17. Its
	/// Get, Put and schema must stay aligned in the same way as in EnterGame.
	/// </summary>
	public class EnterGameMode : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Same shared leading fields as the other two schemas, then one plain string scene_type.
		/// Because it is not a null union, scene_type is expected to hold a string rather than null
		/// when written.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""EnterGameMode"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""scene_type"",""type"":""string""}]}");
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
		/// Only field not in the shared block; it defaults to null until set.
		/// </summary>
		private string _scene_type;
		/// <summary>
		/// Returns the one static schema instance shared by every EnterGameMode object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return EnterGameMode._SCHEMA;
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
		public string scene_type
		{
			get
			{
				return this._scene_type;
			}
			set
			{
				this._scene_type = value;
			}
		}
		/// <summary>
		/// Positions 0 to 16 return the shared fields and 17 returns scene_type. Any other index,
		/// e.g. 18, throws AvroRuntimeException naming the index.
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
				return this.scene_type;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Casts each value to the exact property type, so a mismatched boxed numeric type throws
		/// InvalidCastException. For example, an Int32 passed for position 4, player_power, fails
		/// the cast. Position 17 accepts any string, including null.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0:
				this.user_id = (System.String)fieldValue;
				break;
			case 1:
				this.client_timestamp = (System.Int64)fieldValue;
				break;
			case 2:
				this.keep_level = (System.Int32)fieldValue;
				break;
			case 3:
				this.lord_level = (System.Int32)fieldValue;
				break;
			case 4:
				this.player_power = (System.Int64)fieldValue;
				break;
			case 5:
				this.player_vip_level = (System.Int32)fieldValue;
				break;
			case 6:
				this.vip_active = (System.Boolean)fieldValue;
				break;
			case 7:
				this.loc_x = (System.Int32)fieldValue;
				break;
			case 8:
				this.loc_y = (System.Int32)fieldValue;
				break;
			case 9:
				this.loc_k = (System.Int64)fieldValue;
				break;
			case 10:
				this.leige_id = (System.String)fieldValue;
				break;
			case 11:
				this.allegiance_id = (System.String)fieldValue;
				break;
			case 12:
				this.dedupe_index = (System.Int32)fieldValue;
				break;
			case 13:
				this.sop_name = (System.String)fieldValue;
				break;
			case 14:
				this.data_version = (System.String)fieldValue;
				break;
			case 15:
				this.build_version = (System.String)fieldValue;
				break;
			case 16:
				this.EventName = (System.String)fieldValue;
				break;
			case 17:
				this.scene_type = (System.String)fieldValue;
				break;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// Appends scene_type as one "scene_type=[value]\n" line after the shared-field text. A
		/// null scene_type prints as empty brackets.
		/// </summary>
		public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(AnalyticEventUtils.CommonDataToString(this));
		sb.Append(String.Format("scene_type=[{0}]\n", scene_type));
		return sb.ToString();
	}
}
}
namespace GameClient
{
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Record with 23 fields: the shared block at positions 0 to 16, then platform, offer_defname,
	/// locale, currency, gross_local and ui_funnel_id at 17 to 22.
	/// </summary>
	public class EnterInterstitial : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// gross_local is a null-first union of null and double, held as Nullable&lt;double&gt;.
		/// ui_funnel_id is a union listing string before null, so it may also hold null. platform,
		/// offer_defname, locale and currency are plain strings.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""EnterInterstitial"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""platform"",""type"":""string""},{""name"":""offer_defname"",""type"":""string""},{""name"":""locale"",""type"":""string""},{""name"":""currency"",""type"":""string""},{""name"":""gross_local"",""type"":[""null"",""double""]},{""name"":""ui_funnel_id"",""type"":[""string"",""null""]}]}");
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
		private string _offer_defname;
		private string _locale;
		private string _currency;
		/// <summary>
		/// Nullable so the schema's null branch can be represented: no value means null, not zero.
		/// </summary>
		private System.Nullable<double> _gross_local;
		private string _ui_funnel_id;
		public virtual Schema Schema
		{
			get
			{
				return EnterInterstitial._SCHEMA;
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
		public string offer_defname
		{
			get
			{
				return this._offer_defname;
			}
			set
			{
				this._offer_defname = value;
			}
		}
		public string locale
		{
			get
			{
				return this._locale;
			}
			set
			{
				this._locale = value;
			}
		}
		public string currency
		{
			get
			{
				return this._currency;
			}
			set
			{
				this._currency = value;
			}
		}
		/// <summary>
		/// A null value means the field is absent. A value of 0.0 is a present value and is
		/// distinct from null.
		/// </summary>
		public System.Nullable<double> gross_local
		{
			get
			{
				return this._gross_local;
			}
			set
			{
				this._gross_local = value;
			}
		}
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
		/// Positions follow the schema order. Case 21 boxes the Nullable&lt;double&gt;: a null
		/// value returns a null reference and a present value returns a boxed double, e.g. 4.99
		/// comes back as a boxed Double. Indexes outside 0 to 22 throw AvroRuntimeException.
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
				return this.platform;
			case 18:
				return this.offer_defname;
			case 19:
				return this.locale;
			case 20:
				return this.currency;
			case 21:
				return this.gross_local;
			case 22:
				return this.ui_funnel_id;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Each case casts to the exact property type, so wrong boxed types throw
		/// InvalidCastException. Positions 10, 11, 21 and 22 accept null as a legal union value.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0:
				this.user_id = (System.String)fieldValue;
				break;
			case 1:
				this.client_timestamp = (System.Int64)fieldValue;
				break;
			case 2:
				this.keep_level = (System.Int32)fieldValue;
				break;
			case 3:
				this.lord_level = (System.Int32)fieldValue;
				break;
			case 4:
				this.player_power = (System.Int64)fieldValue;
				break;
			case 5:
				this.player_vip_level = (System.Int32)fieldValue;
				break;
			case 6:
				this.vip_active = (System.Boolean)fieldValue;
				break;
			case 7:
				this.loc_x = (System.Int32)fieldValue;
				break;
			case 8:
				this.loc_y = (System.Int32)fieldValue;
				break;
			case 9:
				this.loc_k = (System.Int64)fieldValue;
				break;
			case 10:
				this.leige_id = (System.String)fieldValue;
				break;
			case 11:
				this.allegiance_id = (System.String)fieldValue;
				break;
			case 12:
				this.dedupe_index = (System.Int32)fieldValue;
				break;
			case 13:
				this.sop_name = (System.String)fieldValue;
				break;
			case 14:
				this.data_version = (System.String)fieldValue;
				break;
			case 15:
				this.build_version = (System.String)fieldValue;
				break;
			case 16:
				this.EventName = (System.String)fieldValue;
				break;
			case 17:
				this.platform = (System.String)fieldValue;
				break;
			case 18:
				this.offer_defname = (System.String)fieldValue;
				break;
			case 19:
				this.locale = (System.String)fieldValue;
				break;
			case 20:
				this.currency = (System.String)fieldValue;
				break;
			case 21:
				// The cast to Nullable<double> accepts null or a boxed Double only. A boxed Single
				// or Int32, e.g. 5, throws InvalidCastException, so callers must pass 5.0.
				this.gross_local = (System.Nullable<double>)fieldValue;
				break;
			case 22:
				// ui_funnel_id takes any string or null, matching its two-branch union.
				this.ui_funnel_id = (System.String)fieldValue;
				break;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// Appends the six trailing fields after the shared-field text, in the order offer_defname,
		/// locale, platform, currency, gross_local, ui_funnel_id, which differs from the schema
		/// order. Each formatted string already ends in "\n" and AppendLine adds
		/// Environment.NewLine after it, so each entry is followed by two line breaks. A null
		/// gross_local or string prints as empty brackets.
		/// </summary>
		public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(AnalyticEventUtils.CommonDataToString(this));
		sb.AppendLine(String.Format("offer_defname=[{0}]\n", offer_defname));
		sb.AppendLine(String.Format("locale=[{0}]\n", locale));
		sb.AppendLine(String.Format("platform=[{0}]\n", platform));
		sb.AppendLine(String.Format("currency=[{0}]\n", currency));
		sb.AppendLine(String.Format("gross_local=[{0}]\n", gross_local));
		sb.AppendLine(String.Format("ui_funnel_id=[{0}]\n", ui_funnel_id));
		return sb.ToString();
	}
}
}
