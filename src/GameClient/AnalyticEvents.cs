/*
 * Defines Avro specific-record classes for four analytics events: an offer buy tap, a player
 * authentication, a failed authentication and a player rename. Each class pairs a static schema
 * parsed from JSON with private fields. It exposes those fields both through properties and
 * through positional Get and Put, which an Avro specific reader or writer calls with indexes taken
 * from the schema's field list. The two classes that also implement ICommonEventData begin with
 * the same seventeen fields at positions 0 to 16, ending with EventName. Their ToString hands that
 * shared part to AnalyticEventUtils.CommonDataToString before appending their own fields. In every
 * class, the order of fields in the schema JSON must stay in step with the case numbers in Get and
 * Put.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Avro;
using Avro.Specific;
using Avro.Reflect;
using GameShared;
namespace GameClient
{
	/// <summary>
	/// Record with 28 fields. Positions 0 to 16 match PlayerRenamed field for field. Positions 17
	/// to 27 carry offer, pricing, wallet and purchase data, including three string-to-long maps.
	/// </summary>
	public class OfferBuyTap : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once, when the type is first initialized, so a malformed JSON string surfaces as
		/// a type initialization failure rather than at the call site. The order of the fields
		/// array fixes the indexes used by Get and Put: user_id is 0 and ui_funnel_id is 27. Only
		/// leige_id, allegiance_id, gross_local, buytapresolved_pairing_id and ui_funnel_id are
		/// unions with null; every other string and map field is declared without a null branch.
		/// The field is public static and not readonly, so assigning it changes the schema every
		/// instance reports.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"OfferBuyTap\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"offer_defname\",\"type\":\"string\"},{\"name\":\"offer_endtime\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"store_platform\",\"type\":\"string\"},{\"name\":\"locale\",\"type\":\"string\"},{\"name\":\"currency\",\"type\":\"string\"},{\"name\":\"gross_local\",\"type\":[\"null\",\"double\"]},{\"name\":\"wallet_currency\",\"type\":{\"type\":\"map\",\"values\":\"long\"}},{\"name\":\"purchase_items\",\"type\":{\"type\":\"map\",\"values\":\"long\"}},{\"name\":\"purchase_xp\",\"type\":{\"type\":\"map\",\"values\":\"long\"}},{\"name\":\"buytapresolved_pairing_id\",\"type\":[\"string\",\"null\"]},{\"name\":\"ui_funnel_id\",\"type\":[\"string\",\"null\"]}]}");
		private string _user_id;
		/// <summary>
		/// Stored as a plain long; the schema tags this field timestamp-millis, but no conversion
		/// happens in this class, so callers supply the number as it should be written.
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
		/// Schema type is ["null","string"], so null is a valid value here as well as any string.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		/// <summary>
		/// Plain int in the schema, so it defaults to 0 until set and cannot be null.
		/// </summary>
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private string _offer_defname;
		/// <summary>
		/// Plain long tagged timestamp-millis in the schema, like client_timestamp; nothing here
		/// converts or validates it.
		/// </summary>
		private long _offer_endtime;
		private string _store_platform;
		private string _locale;
		private string _currency;
		/// <summary>
		/// Nullable so that it can carry the "null" branch of the ["null","double"] union; when it
		/// has no value, Get returns null and ToString prints empty brackets.
		/// </summary>
		private double? _gross_local;
		/// <summary>
		/// The three maps match schema type map with long values. Avro map keys are strings, hence
		/// Dictionary&lt;string, long&gt;. Put stores the dictionary reference it receives, so
		/// later changes to that dictionary are visible through this record.
		/// </summary>
		private Dictionary<string, long> _wallet_currency;
		private Dictionary<string, long> _purchase_items;
		private Dictionary<string, long> _purchase_xp;
		/// <summary>
		/// These two unions list string before null (["string","null"]), the reverse of leige_id
		/// and allegiance_id; a null value is still valid for both.
		/// </summary>
		private string _buytapresolved_pairing_id;
		private string _ui_funnel_id;
		/// <summary>
		/// Returns the shared static schema, so every instance reports the same Schema object
		/// regardless of its field values.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return OfferBuyTap._SCHEMA;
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
		public long offer_endtime
		{
			get
			{
				return this._offer_endtime;
			}
			set
			{
				this._offer_endtime = value;
			}
		}
		public string store_platform
		{
			get
			{
				return this._store_platform;
			}
			set
			{
				this._store_platform = value;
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
		public double? gross_local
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
		public Dictionary<string, long> wallet_currency
		{
			get
			{
				return this._wallet_currency;
			}
			set
			{
				this._wallet_currency = value;
			}
		}
		public Dictionary<string, long> purchase_items
		{
			get
			{
				return this._purchase_items;
			}
			set
			{
				this._purchase_items = value;
			}
		}
		public Dictionary<string, long> purchase_xp
		{
			get
			{
				return this._purchase_xp;
			}
			set
			{
				this._purchase_xp = value;
			}
		}
		public string buytapresolved_pairing_id
		{
			get
			{
				return this._buytapresolved_pairing_id;
			}
			set
			{
				this._buytapresolved_pairing_id = value;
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
		/// Returns the boxed value at a schema position. For example, Get(1) returns a boxed long,
		/// Get(6) a boxed bool, and Get(22) returns null when gross_local has no value, because
		/// boxing an empty Nullable&lt;double&gt; yields null. Any index outside 0 to 27 throws
		/// AvroRuntimeException with the index in its message, for example "Bad index 28 in Get()".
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
				case 17: return this.offer_defname;
				case 18: return this.offer_endtime;
				case 19: return this.store_platform;
				case 20: return this.locale;
				case 21: return this.currency;
				case 22: return this.gross_local;
				case 23: return this.wallet_currency;
				case 24: return this.purchase_items;
				case 25: return this.purchase_xp;
				case 26: return this.buytapresolved_pairing_id;
				case 27: return this.ui_funnel_id;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Sets the field at a schema position from an object, using casts that demand the exact
		/// runtime type. Put(1, 5) with a boxed int throws InvalidCastException, because a boxed
		/// Int32 cannot be unboxed as Int64. Put(2, null) throws NullReferenceException when
		/// unboxing to Int32. String and dictionary cases accept null. An index outside 0 to 27
		/// throws AvroRuntimeException and changes nothing.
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
				case 17: this.offer_defname = (System.String)fieldValue; break;
				case 18: this.offer_endtime = (System.Int64)fieldValue; break;
				case 19: this.store_platform = (System.String)fieldValue; break;
				case 20: this.locale = (System.String)fieldValue; break;
				case 21: this.currency = (System.String)fieldValue; break;
				// Unboxing to Nullable<double> accepts either null, giving no value, or a boxed
				// double; a boxed float or int throws InvalidCastException.
				case 22: this.gross_local = (Nullable<System.Double>)fieldValue; break;
				// The cast requires an actual Dictionary<string, long>. Any other IDictionary
				// implementation, or a dictionary with different value types, throws
				// InvalidCastException.
				case 23: this.wallet_currency = (Dictionary<System.String, System.Int64>)fieldValue; break;
				case 24: this.purchase_items = (Dictionary<System.String, System.Int64>)fieldValue; break;
				case 25: this.purchase_xp = (Dictionary<System.String, System.Int64>)fieldValue; break;
				case 26: this.buytapresolved_pairing_id = (System.String)fieldValue; break;
				case 27: this.ui_funnel_id = (System.String)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Builds a readable dump: the shared common-data text first, then the offer scalar fields,
		/// then the three maps. Each entry is text ending in "\n" passed to AppendLine, so it is
		/// followed by both "\n" and Environment.NewLine. Where the newline is "\n", that leaves an
		/// empty line between entries.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			

			// Passes this instance as ICommonEventData, so the shared fields at positions 0 to 16
			// are formatted by the helper rather than here.
			buffer.Append(AnalyticEventUtils.CommonDataToString(this));

			buffer.AppendLine("offer_defname=[" + offer_defname+"]" + "\n");

			buffer.AppendLine("offer_endtime=[" + offer_endtime+"]" + "\n");

			buffer.AppendLine("store_platform=[" + store_platform+"]" + "\n");

			buffer.AppendLine("locale=[" + locale+"]" + "\n");

			buffer.AppendLine("currency=[" + currency+"]" + "\n");

			// Concatenating an empty Nullable<double> yields an empty string, so an unset
			// gross_local prints as "gross_local=[]".
			buffer.AppendLine("gross_local=[" + gross_local+"]" + "\n");

			buffer.AppendLine("buytapresolved_pairing_id=[" + buytapresolved_pairing_id+"]" + "\n");

			buffer.AppendLine("ui_funnel_id=[" + ui_funnel_id+"]" + "\n");

			// Each map prints as its name on one line followed by the text from the Stringify
			// extension method. Dictionary itself has no such member, so the call resolves to an
			// extension method.
			buffer.AppendLine("wallet_currency" + "\n" +
				wallet_currency.Stringify() + "\n");

			buffer.AppendLine("purchase_items" + "\n" +
				purchase_items.Stringify() + "\n");

			buffer.AppendLine("purchase_xp" + "\n" +
				purchase_xp.Stringify() + "\n");

			return buffer.ToString();
		}
	}
}
namespace GameClient //PlayerAuth
{
	/// <summary>
	/// Authentication record with 14 fields, every one a string. EventName sits at position 0 and
	/// user_id and device_id at 12 and 13. It does not implement ICommonEventData, so it carries
	/// none of the shared fields that OfferBuyTap and PlayerRenamed have.
	/// </summary>
	public class PlayerAuth : ISpecificRecord, IAnalyticEvent
	{
		/// <summary>
		/// All 14 fields are declared plain "string" with no null union. The field order here fixes
		/// the positions that Get and Put use, from EventName at 0 to device_id at 13.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"PlayerAuth\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"idfa\",\"type\":\"string\"},{\"name\":\"idfv\",\"type\":\"string\"},{\"name\":\"android_adid\",\"type\":\"string\"},{\"name\":\"client_build\",\"type\":\"string\"},{\"name\":\"device_type\",\"type\":\"string\"},{\"name\":\"client_timezone\",\"type\":\"string\"},{\"name\":\"device_culture\",\"type\":\"string\"},{\"name\":\"app_language\",\"type\":\"string\"},{\"name\":\"device_os\",\"type\":\"string\"},{\"name\":\"apple_model\",\"type\":\"string\"},{\"name\":\"android_model\",\"type\":\"string\"},{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"device_id\",\"type\":\"string\"}]}");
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
		private string _user_id;
		private string _device_id;
		public virtual Schema Schema
		{
			get
			{
				return PlayerAuth._SCHEMA;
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
		public string device_id
		{
			get
			{
				return this._device_id;
			}
			set
			{
				this._device_id = value;
			}
		}
		/// <summary>
		/// Returns the string at a schema position, which may be null when the field was never set.
		/// Indexes outside 0 to 13 throw AvroRuntimeException naming the index.
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
				case 0: return this.EventName;
				case 1: return this.idfa;
				case 2: return this.idfv;
				case 3: return this.android_adid;
				case 4: return this.client_build;
				case 5: return this.device_type;
				case 6: return this.client_timezone;
				case 7: return this.device_culture;
				case 8: return this.app_language;
				case 9: return this.device_os;
				case 10: return this.apple_model;
				case 11: return this.android_model;
				case 12: return this.user_id;
				case 13: return this.device_id;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Every case casts to string, so null or any string is accepted, and any other object type
		/// throws InvalidCastException. Indexes outside 0 to 13 throw AvroRuntimeException.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.EventName = (System.String)fieldValue; break;
				case 1: this.idfa = (System.String)fieldValue; break;
				case 2: this.idfv = (System.String)fieldValue; break;
				case 3: this.android_adid = (System.String)fieldValue; break;
				case 4: this.client_build = (System.String)fieldValue; break;
				case 5: this.device_type = (System.String)fieldValue; break;
				case 6: this.client_timezone = (System.String)fieldValue; break;
				case 7: this.device_culture = (System.String)fieldValue; break;
				case 8: this.app_language = (System.String)fieldValue; break;
				case 9: this.device_os = (System.String)fieldValue; break;
				case 10: this.apple_model = (System.String)fieldValue; break;
				case 11: this.android_model = (System.String)fieldValue; break;
				case 12: this.user_id = (System.String)fieldValue; break;
				case 13: this.device_id = (System.String)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Builds a dump of every field except EventName, using Append so each entry ends with a
		/// single "\n". The output lists android_model before apple_model, the reverse of their
		/// order in the schema and in Get.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();

			// The first three entries call ToString on the field, so idfa, idfv and android_adid
			// must be non-null when this runs, or a NullReferenceException is thrown. The
			// remaining entries concatenate directly, and a null value prints as empty brackets,
			// for example "device_id=[]".
			buffer.Append("idfa=[" + idfa.ToString()+"]" + "\n");

			buffer.Append("idfv=[" + idfv.ToString()+"]" + "\n");

			buffer.Append("android_adid=[" + android_adid.ToString()+"]" + "\n");

			buffer.Append("client_build=[" + client_build+"]" + "\n");

			buffer.Append("device_type=[" + device_type+"]" + "\n");

			buffer.Append("client_timezone=[" + client_timezone+"]" + "\n");

			buffer.Append("device_culture=[" + device_culture+"]" + "\n");

			buffer.Append("app_language=[" + app_language+"]" + "\n");

			buffer.Append("device_os=[" + device_os+"]" + "\n");

			buffer.Append("android_model=[" + android_model+"]" + "\n");

			buffer.Append("apple_model=[" + apple_model+"]" + "\n");

			buffer.Append("user_id=[" + user_id+"]" + "\n");

			buffer.Append("device_id=[" + device_id+"]" + "\n");

			return buffer.ToString();
		}
	}
}
namespace GameClient //PlayerAuthFail
{
	/// <summary>
	/// Failed-authentication record. Its first twelve fields match PlayerAuth by name and position,
	/// EventName through android_model at 0 to 11. Position 12 holds the int fail_status_code, and
	/// there is no user_id or device_id.
	/// </summary>
	public class PlayerAuthFail : ISpecificRecord, IAnalyticEvent
	{
		/// <summary>
		/// Thirteen fields. Twelve are plain strings without a null branch, and fail_status_code at
		/// position 12 is a plain int.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"PlayerAuthFail\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"idfa\",\"type\":\"string\"},{\"name\":\"idfv\",\"type\":\"string\"},{\"name\":\"android_adid\",\"type\":\"string\"},{\"name\":\"client_build\",\"type\":\"string\"},{\"name\":\"device_type\",\"type\":\"string\"},{\"name\":\"client_timezone\",\"type\":\"string\"},{\"name\":\"device_culture\",\"type\":\"string\"},{\"name\":\"app_language\",\"type\":\"string\"},{\"name\":\"device_os\",\"type\":\"string\"},{\"name\":\"apple_model\",\"type\":\"string\"},{\"name\":\"android_model\",\"type\":\"string\"},{\"name\":\"fail_status_code\",\"type\":\"int\"}]}");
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
		/// <summary>
		/// Value-typed, so it reads 0 until assigned and Put cannot set it to null.
		/// </summary>
		private int _fail_status_code;
		public virtual Schema Schema
		{
			get
			{
				return PlayerAuthFail._SCHEMA;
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
		public int fail_status_code
		{
			get
			{
				return this._fail_status_code;
			}
			set
			{
				this._fail_status_code = value;
			}
		}
		/// <summary>
		/// Returns the field at a schema position, boxing fail_status_code as an int at index 12.
		/// Indexes outside 0 to 12 throw AvroRuntimeException with the index in the message.
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
				case 0: return this.EventName;
				case 1: return this.idfa;
				case 2: return this.idfv;
				case 3: return this.android_adid;
				case 4: return this.client_build;
				case 5: return this.device_type;
				case 6: return this.client_timezone;
				case 7: return this.device_culture;
				case 8: return this.app_language;
				case 9: return this.device_os;
				case 10: return this.apple_model;
				case 11: return this.android_model;
				case 12: return this.fail_status_code;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// String cases accept null or any string. Case 12 unboxes to Int32, so Put(12, null)
		/// throws NullReferenceException and Put(12, 404L) throws InvalidCastException, because the
		/// boxed value is a long. Indexes outside 0 to 12 throw AvroRuntimeException.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.EventName = (System.String)fieldValue; break;
				case 1: this.idfa = (System.String)fieldValue; break;
				case 2: this.idfv = (System.String)fieldValue; break;
				case 3: this.android_adid = (System.String)fieldValue; break;
				case 4: this.client_build = (System.String)fieldValue; break;
				case 5: this.device_type = (System.String)fieldValue; break;
				case 6: this.client_timezone = (System.String)fieldValue; break;
				case 7: this.device_culture = (System.String)fieldValue; break;
				case 8: this.app_language = (System.String)fieldValue; break;
				case 9: this.device_os = (System.String)fieldValue; break;
				case 10: this.apple_model = (System.String)fieldValue; break;
				case 11: this.android_model = (System.String)fieldValue; break;
				case 12: this.fail_status_code = (System.Int32)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Same layout as PlayerAuth.ToString: EventName is omitted, android_model comes before
		/// apple_model, and each entry ends in a single "\n". The status code is the last line.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();

			// As in PlayerAuth, these three entries call ToString on the field, so a null idfa,
			// idfv or android_adid throws NullReferenceException, while the later string fields
			// print null as empty brackets.
			buffer.Append("idfa=[" + idfa.ToString()+"]" + "\n");

			buffer.Append("idfv=[" + idfv.ToString()+"]" + "\n");

			buffer.Append("android_adid=[" + android_adid.ToString()+"]" + "\n");

			buffer.Append("client_build=[" + client_build+"]" + "\n");

			buffer.Append("device_type=[" + device_type+"]" + "\n");

			buffer.Append("client_timezone=[" + client_timezone+"]" + "\n");

			buffer.Append("device_culture=[" + device_culture+"]" + "\n");

			buffer.Append("app_language=[" + app_language+"]" + "\n");

			buffer.Append("device_os=[" + device_os+"]" + "\n");

			buffer.Append("android_model=[" + android_model+"]" + "\n");

			buffer.Append("apple_model=[" + apple_model+"]" + "\n");

			buffer.Append("fail_status_code=[" + fail_status_code.ToString()+"]" + "\n");

			return buffer.ToString();
		}
	}
}
namespace GameClient //PlayerRenamed
{
	/// <summary>
	/// Rename record with 21 fields. Positions 0 to 16 are the same shared fields as OfferBuyTap,
	/// ending with EventName. Positions 17 to 20 hold the old and new names, a price currency
	/// string and an int price.
	/// </summary>
	public class PlayerRenamed : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Only leige_id and allegiance_id are unions with null. The other string fields are plain
		/// "string", and price_paid is a plain int at position 20.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"PlayerRenamed\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"old_playername\",\"type\":\"string\"},{\"name\":\"new_playername\",\"type\":\"string\"},{\"name\":\"price_currency\",\"type\":\"string\"},{\"name\":\"price_paid\",\"type\":\"int\"}]}");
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
		private string _old_playername;
		private string _new_playername;
		private string _price_currency;
		/// <summary>
		/// Value-typed, so it defaults to 0 and Put requires a boxed Int32; a boxed long or null
		/// fails the unboxing cast.
		/// </summary>
		private int _price_paid;
		public virtual Schema Schema
		{
			get
			{
				return PlayerRenamed._SCHEMA;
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
		public string old_playername
		{
			get
			{
				return this._old_playername;
			}
			set
			{
				this._old_playername = value;
			}
		}
		public string new_playername
		{
			get
			{
				return this._new_playername;
			}
			set
			{
				this._new_playername = value;
			}
		}
		public string price_currency
		{
			get
			{
				return this._price_currency;
			}
			set
			{
				this._price_currency = value;
			}
		}
		public int price_paid
		{
			get
			{
				return this._price_paid;
			}
			set
			{
				this._price_paid = value;
			}
		}
		/// <summary>
		/// Returns the boxed field value for positions 0 to 20, in schema order. For example,
		/// Get(18) returns new_playername and Get(20) returns price_paid as a boxed int. Any other
		/// index throws AvroRuntimeException naming the index.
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
				case 17: return this.old_playername;
				case 18: return this.new_playername;
				case 19: return this.price_currency;
				case 20: return this.price_paid;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Sets fields by schema position using exact-type casts. String cases take null or a
		/// string, and the int, long and bool cases need a boxed value of exactly that type. For
		/// example, Put(20, 100L) throws InvalidCastException. Indexes outside 0 to 20 throw
		/// AvroRuntimeException.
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
				case 17: this.old_playername = (System.String)fieldValue; break;
				case 18: this.new_playername = (System.String)fieldValue; break;
				case 19: this.price_currency = (System.String)fieldValue; break;
				case 20: this.price_paid = (System.Int32)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Writes the shared common-data text first, then the four rename-specific fields. Like
		/// OfferBuyTap, each entry passes text ending in "\n" to AppendLine, so every entry is
		/// followed by two line breaks.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			

			buffer.Append(AnalyticEventUtils.CommonDataToString(this));

			buffer.AppendLine("old_playername =[" + old_playername+"]" + "\n");

			buffer.AppendLine("new_playername=[" + new_playername+"]" + "\n");

			buffer.AppendLine("price_currency=[" + price_currency+"]" + "\n");

			// The int is converted by string concatenation, so 0 prints as "price_paid=[0]" when
			// the field was never set.
			buffer.AppendLine("price_paid=[" + price_paid+"]" + "\n");

			return buffer.ToString();
		}
	}
}
