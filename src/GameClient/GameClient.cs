/*
 * Holds Avro specific-record classes for client analytics events, plus one 16-byte Avro fixed
 * type. Each event class parses its JSON schema once into a static field and keeps every schema
 * field in a private backing field behind a plain property. It exposes those fields by position
 * through Get and Put, which the Avro specific writer and reader call to read or fill a record.
 * All four event classes share the same first seventeen fields at positions 0 to 16 and differ
 * only in the fields after them. Each ToString combines shared text from AnalyticEventUtils with
 * the class's own extra fields.
 */
namespace GameClient
{
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Event record whose own fields are error_summary and error_verbose at positions 17 and 18,
	/// giving 19 fields in all. The position numbers in Get and Put must follow the field order in
	/// _SCHEMA, so adding or moving a field means editing the schema string and both switches
	/// together.
	/// </summary>
	public class GameDisconnect : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed when the class is first used. A malformed string would make Schema.Parse throw
		/// inside the type initializer, and then the class could not be used at all. Only leige_id
		/// and allegiance_id are unions with null, so they are the only string fields the schema
		/// lets hold null; every other string is declared as plain string.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""GameDisconnect"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""error_summary"",""type"":""string""},{""name"":""error_verbose"",""type"":""string""}]}");
		/// <summary>
		/// Backing fields keep their C# defaults (null strings, zero numbers, false) until a setter
		/// or Put assigns them, because no constructor here fills them.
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
		private string _error_summary;
		private string _error_verbose;
		/// <summary>
		/// Returns the one static schema, so every instance of the class reports the same Schema
		/// object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return GameDisconnect._SCHEMA;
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
		/// Stored as a raw long. The schema tags the field with timestamp-millis, but nothing here
		/// converts it, so the record carries whatever long the caller stores.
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
		/// <summary>
		/// A long, while the level fields beside it are ints, so Put at position 4 needs a boxed
		/// Int64 and not a boxed Int32.
		/// </summary>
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
		/// <summary>
		/// Unlike loc_x and loc_y this is a long, so a value passed to Put at position 9 must be
		/// boxed as Int64.
		/// </summary>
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
		/// One of the two string fields the schema declares as a null-or-string union, so null is a
		/// valid value for it.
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
		/// <summary>
		/// Last of the shared fields, at position 16. It is stored as given and is not derived from
		/// the class name.
		/// </summary>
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
		public string error_verbose
		{
			get
			{
				return this._error_verbose;
			}
			set
			{
				this._error_verbose = value;
			}
		}
		/// <summary>
		/// Maps a schema position to the current value and boxes numeric and bool fields into
		/// object. Position k must be the k-th field in _SCHEMA; for example, position 9 returns
		/// loc_k, the tenth field listed. Any position outside 0 to 18 throws AvroRuntimeException
		/// with the bad index in its message.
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
				case 17: return this.error_summary;
				case 18: return this.error_verbose;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Stores a value by schema position with a direct cast, so the boxed type must match
		/// exactly. A boxed int at position 1 throws InvalidCastException because client_timestamp
		/// unboxes as Int64, and null at any value-type position fails when unboxed. String
		/// positions accept null through the cast. Positions outside 0 to 18 throw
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
				case 17: this.error_summary = (System.String)fieldValue; break;
				case 18: this.error_verbose = (System.String)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		
		/// <summary>
		/// Builds a text dump that starts with the shared text from
		/// AnalyticEventUtils.CommonDataToString and then adds the two error fields, each written
		/// as name=[value]. Append is used with a trailing \n in the format string, so each field
		/// takes exactly one line. The other event classes here use AppendLine and add a second
		/// line break.
		/// </summary>
		public override string ToString() {
			StringBuilder output = new StringBuilder();
			output.Append(AnalyticEventUtils.CommonDataToString(this));
			output.Append(string.Format( "error_summary=[{0}]\n", error_summary ));
			output.Append(string.Format( "error_verbose=[{0}]\n", error_verbose ));
			return output.ToString();
		}
}
	
	/// <summary>
	/// Holds the same seventeen shared fields as GameDisconnect at positions 0 to 16, then
	/// ftue_script_id at 17 and funnel_step at 18. The classes share no base type, so a change to a
	/// shared field must be repeated in every class's schema, backing fields, properties, Get and
	/// Put.
	/// </summary>
	public class GenericFunnelEvent : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Differs from the GameDisconnect schema only in the record name and its last two fields.
		/// Both of those are plain string, so the schema does not allow them to be null.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""GenericFunnelEvent"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""ftue_script_id"",""type"":""string""},{""name"":""funnel_step"",""type"":""string""}]}");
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
		private string _ftue_script_id;
		private string _funnel_step;
		/// <summary>
		/// Returns this class's own static schema. A reader uses it for this record's field order,
		/// which differs from the other records after position 16.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return GenericFunnelEvent._SCHEMA;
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
		/// <summary>
		/// Position 17 in this record. The same position holds a different field in each sibling
		/// class, so position numbers cannot be reused across record types.
		/// </summary>
		public string ftue_script_id
		{
			get
			{
				return this._ftue_script_id;
			}
			set
			{
				this._ftue_script_id = value;
			}
		}
		public string funnel_step
		{
			get
			{
				return this._funnel_step;
			}
			set
			{
				this._funnel_step = value;
			}
		}
		/// <summary>
		/// Positions 0 to 16 match the other event classes, and 17 and 18 return the funnel fields.
		/// For example, Get(18) returns funnel_step and Get(19) throws AvroRuntimeException.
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
				case 17: return this.ftue_script_id;
				case 18: return this.funnel_step;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Casts each value to the exact field type. A wrong boxed type raises
		/// InvalidCastException, not an Avro error, and only positions 0 to 18 are accepted.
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
				case 17: this.ftue_script_id = (System.String)fieldValue; break;
				case 18: this.funnel_step = (System.String)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		
		/// <summary>
		/// Appends the funnel fields after the shared text. Each format string already ends in \n
		/// and AppendLine then adds Environment.NewLine, so each field here is followed by an empty
		/// line in the output.
		/// </summary>
		public override string ToString() {
			StringBuilder output = new StringBuilder();
			output.Append(AnalyticEventUtils.CommonDataToString(this));
			output.AppendLine(string.Format( "ftue_script_id=[{0}]\n", ftue_script_id ));
			output.AppendLine(string.Format( "funnel_step=[{0}]\n", funnel_step ));
			return output.ToString();
		}
}
	
	/// <summary>
	/// Has the same layout as the funnel event except for its own fields: tutorial_name at 17 and
	/// tutorial_step at 18, both plain strings in the schema.
	/// </summary>
	public class GenericTutorialEvent : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// The record name and namespace give the full name GameClient.GenericTutorialEvent. That
		/// name is what tells this schema apart from the funnel schema, whose field types line up
		/// with this one position by position.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""GenericTutorialEvent"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""tutorial_name"",""type"":""string""},{""name"":""tutorial_step"",""type"":""string""}]}");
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
		private string _tutorial_name;
		private string _tutorial_step;
		public virtual Schema Schema
		{
			get
			{
				return GenericTutorialEvent._SCHEMA;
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
		public string tutorial_name
		{
			get
			{
				return this._tutorial_name;
			}
			set
			{
				this._tutorial_name = value;
			}
		}
		public string tutorial_step
		{
			get
			{
				return this._tutorial_step;
			}
			set
			{
				this._tutorial_step = value;
			}
		}
		/// <summary>
		/// Uses the same mapping as the other 19-field records: position 17 gives tutorial_name, 18
		/// gives tutorial_step, and any other position outside 0 to 18 throws.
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
				case 17: return this.tutorial_name;
				case 18: return this.tutorial_step;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Every field from position 17 on is a string, so those positions accept any string or
		/// null. The earlier value-type positions need exactly the boxed type named in each cast.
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
				case 17: this.tutorial_name = (System.String)fieldValue; break;
				case 18: this.tutorial_step = (System.String)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		
		/// <summary>
		/// Writes the shared text first, then tutorial_name and tutorial_step. As in the funnel
		/// event, the trailing \n plus AppendLine leaves an empty line after each field.
		/// </summary>
		public override string ToString() {
			StringBuilder output = new StringBuilder();
			output.Append(AnalyticEventUtils.CommonDataToString(this));
			output.AppendLine(string.Format( "tutorial_name=[{0}]\n", tutorial_name ));
			output.AppendLine(string.Format( "tutorial_step=[{0}]\n", tutorial_step ));
			return output.ToString();
		}
}
	
	/// <summary>
	/// The largest record here, with the seventeen shared fields plus seven of its own at positions
	/// 17 to 23, 24 in all. Its own fields mix strings, ints and one float, so Put on those
	/// positions needs matching boxed types.
	/// </summary>
	public class GoldClick : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// gross_local is an Avro float, which maps to System.Single here. gold_amount, held_gold
		/// and time_on_screen are Avro ints. None of the seven extra fields is a null union, so
		/// none of its extra strings is allowed to be null by the schema.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""GoldClick"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""sku_type"",""type"":""string""},{""name"":""gold_amount"",""type"":""int""},{""name"":""held_gold"",""type"":""int""},{""name"":""gross_local"",""type"":""float""},{""name"":""currency_locale"",""type"":""string""},{""name"":""time_on_screen"",""type"":""int""},{""name"":""sku_order"",""type"":""string""}]}");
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
		private string _sku_type;
		private int _gold_amount;
		private int _held_gold;
		private float _gross_local;
		private string _currency_locale;
		private int _time_on_screen;
		private string _sku_order;
		public virtual Schema Schema
		{
			get
			{
				return GoldClick._SCHEMA;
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
		public string sku_type
		{
			get
			{
				return this._sku_type;
			}
			set
			{
				this._sku_type = value;
			}
		}
		public int gold_amount
		{
			get
			{
				return this._gold_amount;
			}
			set
			{
				this._gold_amount = value;
			}
		}
		public int held_gold
		{
			get
			{
				return this._held_gold;
			}
			set
			{
				this._held_gold = value;
			}
		}
		/// <summary>
		/// Single precision, so a value such as 4.99 is stored as the nearest float. Widened to
		/// double it becomes about 4.989999771, so comparisons against a double 4.99 are not equal.
		/// </summary>
		public float gross_local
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
		public string currency_locale
		{
			get
			{
				return this._currency_locale;
			}
			set
			{
				this._currency_locale = value;
			}
		}
		public int time_on_screen
		{
			get
			{
				return this._time_on_screen;
			}
			set
			{
				this._time_on_screen = value;
			}
		}
		public string sku_order
		{
			get
			{
				return this._sku_order;
			}
			set
			{
				this._sku_order = value;
			}
		}
		/// <summary>
		/// Positions 17 to 23 return this record's own fields in schema order. For example, Get(20)
		/// boxes gross_local as a Single, and Get(24) throws AvroRuntimeException.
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
				case 17: return this.sku_type;
				case 18: return this.gold_amount;
				case 19: return this.held_gold;
				case 20: return this.gross_local;
				case 21: return this.currency_locale;
				case 22: return this.time_on_screen;
				case 23: return this.sku_order;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Position 20 is cast to System.Single, so a boxed double throws InvalidCastException and
		/// must first be converted to float. Positions 18, 19 and 22 likewise need a boxed Int32,
		/// and a boxed long fails there.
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
				case 17: this.sku_type = (System.String)fieldValue; break;
				case 18: this.gold_amount = (System.Int32)fieldValue; break;
				case 19: this.held_gold = (System.Int32)fieldValue; break;
				case 20: this.gross_local = (System.Single)fieldValue; break;
				case 21: this.currency_locale = (System.String)fieldValue; break;
				case 22: this.time_on_screen = (System.Int32)fieldValue; break;
				case 23: this.sku_order = (System.String)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		
		/// <summary>
		/// Adds the seven own fields after the shared text in schema order. string.Format is called
		/// without a format provider, so gross_local uses the current thread culture and its
		/// decimal separator can be a comma. As in the other AppendLine-based classes, an empty
		/// line follows each entry.
		/// </summary>
		public override string ToString() {
			StringBuilder output = new StringBuilder();
			output.Append(AnalyticEventUtils.CommonDataToString(this));
			output.AppendLine(string.Format( "sku_type=[{0}]\n", sku_type ));
			output.AppendLine(string.Format( "gold_amount=[{0}]\n", gold_amount ));
			output.AppendLine(string.Format( "held_gold=[{0}]\n", held_gold ));
			output.AppendLine(string.Format( "gross_local=[{0}]\n", gross_local ));
			output.AppendLine(string.Format( "currency_locale=[{0}]\n", currency_locale ));
			output.AppendLine(string.Format( "time_on_screen=[{0}]\n", time_on_screen ));
			output.AppendLine(string.Format( "sku_order=[{0}]\n", sku_order ));
			return output.ToString();
		}
}
	
	/// <summary>
	/// Avro fixed type holding exactly 16 bytes. The size appears twice, as the literal in _SCHEMA
	/// and as fixedSize, so changing one requires changing the other to keep the schema and the
	/// allocated value the same length.
	/// </summary>
	public class GuidAsFixed16 : SpecificFixed
	{
		/// <summary>
		/// Static fields are all initialized before any instance is created, so fixedSize is
		/// already 16 here even though it is declared lower in the class. The value goes to
		/// SpecificFixed, which sizes the instance's byte value from it.
		/// </summary>
		public GuidAsFixed16() : base(fixedSize) {}
		/// <summary>
		/// Parses a fixed schema of size 16 whose full name is GameClient.GuidAsFixed16.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""fixed"",""name"":""GuidAsFixed16"",""namespace"":""GameClient"",""size"":16}");
		/// <summary>
		/// Declared after _SCHEMA. Static initializers run in text order, but the _SCHEMA
		/// initializer does not read this field, so the order has no effect.
		/// </summary>
		private static uint fixedSize = 16;
		/// <summary>
		/// Read-only static view of the byte count, usable without creating an instance.
		/// </summary>
		public static uint FixedSize
		{
			get
			{
				return GuidAsFixed16.fixedSize;
			}
		}
		/// <summary>
		/// Overrides the base Schema so every instance reports the static 16-byte fixed schema.
		/// </summary>
		public override global::Avro.Schema Schema
		{
			get
			{
				return GuidAsFixed16._SCHEMA;
			}
		}
	}
}
