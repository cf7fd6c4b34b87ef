/*
 * Holds one rating-prompt-open analytic event as an Avro specific record of 21 fields, in the
 * order of its parsed schema string. Positions 0-16 hold the same fields, in the same order, as
 * the other event records here. Positions 17-20 add four strings: panel_name, rating_IID, trigger
 * and device_type. Avro serialization goes through Schema, Get and Put, which must agree with the
 * schema position by position, while game code uses the named properties over the same backing
 * fields. ToString appends those four fields after a shared helper's output.
 */
namespace GameClient {
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Holds data only: the properties have no checks, so every string, including trigger and
	/// device_type, stays null until set.
	/// </summary>
	public class RatingPromptOpen : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData {
		/// <summary>
		/// Parsed once, when the type is first used; a malformed string surfaces as a
		/// TypeInitializationException. Only leige_id and allegiance_id are unions with null, so
		/// trigger and device_type have no null branch in the schema.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"RatingPromptOpen\",\"namespace\":\"GameClient\",\"fields\":[" +
				"{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"}," +
				"{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"}," +
				"{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"}," +
				"{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]}," +
				"{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"}," +
				"{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"}," +
				"{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"panel_name\",\"type\":\"string\"},{\"name\":\"rating_IID\",\"type\":\"string\"}," +
				"{\"name\":\"trigger\",\"type\":\"string\"},{\"name\":\"device_type\",\"type\":\"string\"}]}");
		/// <summary>
		/// Backing fields in schema order. Unset strings stay null, which the schema permits only
		/// for leige_id and allegiance_id.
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
		private string _panel_name;
		private string _rating_IID;
		private string _trigger;
		private string _device_type;
		/// <summary>
		/// All instances return the same static schema, which the Avro reader and writer use for
		/// field order and types.
		/// </summary>
		public virtual Schema Schema {
			get {
				return RatingPromptOpen._SCHEMA;
			}
		}
		public string user_id {
			get {
				return this._user_id;
			}
			set {
				this._user_id = value;
			}
		}
		public long client_timestamp {
			get {
				return this._client_timestamp;
			}
			set {
				this._client_timestamp = value;
			}
		}
		public int keep_level {
			get {
				return this._keep_level;
			}
			set {
				this._keep_level = value;
			}
		}
		public int lord_level {
			get {
				return this._lord_level;
			}
			set {
				this._lord_level = value;
			}
		}
		public long player_power {
			get {
				return this._player_power;
			}
			set {
				this._player_power = value;
			}
		}
		public int player_vip_level {
			get {
				return this._player_vip_level;
			}
			set {
				this._player_vip_level = value;
			}
		}
		public bool vip_active {
			get {
				return this._vip_active;
			}
			set {
				this._vip_active = value;
			}
		}
		public int loc_x {
			get {
				return this._loc_x;
			}
			set {
				this._loc_x = value;
			}
		}
		public int loc_y {
			get {
				return this._loc_y;
			}
			set {
				this._loc_y = value;
			}
		}
		public long loc_k {
			get {
				return this._loc_k;
			}
			set {
				this._loc_k = value;
			}
		}
		public string leige_id {
			get {
				return this._leige_id;
			}
			set {
				this._leige_id = value;
			}
		}
		public string allegiance_id {
			get {
				return this._allegiance_id;
			}
			set {
				this._allegiance_id = value;
			}
		}
		public int dedupe_index {
			get {
				return this._dedupe_index;
			}
			set {
				this._dedupe_index = value;
			}
		}
		public string sop_name {
			get {
				return this._sop_name;
			}
			set {
				this._sop_name = value;
			}
		}
		public string data_version {
			get {
				return this._data_version;
			}
			set {
				this._data_version = value;
			}
		}
		public string build_version {
			get {
				return this._build_version;
			}
			set {
				this._build_version = value;
			}
		}
		public string EventName {
			get {
				return this._EventName;
			}
			set {
				this._EventName = value;
			}
		}
		public string panel_name {
			get {
				return this._panel_name;
			}
			set {
				this._panel_name = value;
			}
		}
		public string rating_IID {
			get {
				return this._rating_IID;
			}
			set {
				this._rating_IID = value;
			}
		}
		public string trigger {
			get {
				return this._trigger;
			}
			set {
				this._trigger = value;
			}
		}
		public string device_type {
			get {
				return this._device_type;
			}
			set {
				this._device_type = value;
			}
		}
		/// <summary>
		/// Positions 17-20 are the open-specific strings; for example, Get(20) returns device_type,
		/// which may be null if never set. Anything outside 0-20 throws AvroRuntimeException.
		/// </summary>
		public virtual object Get(int fieldPos) {
			switch (fieldPos) {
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
			case 18: return this.rating_IID;
			case 19: return this.trigger;
			case 20: return this.device_type;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// The Avro reader calls this with decoded values in schema order. The four open-specific
		/// cases are string casts, so a null passes them, while value-type cases such as keep_level
		/// throw on a null or on a differently boxed number.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue) {
			switch (fieldPos) {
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
			case 17: this.panel_name = (System.String)fieldValue; break;
			case 18: this.rating_IID = (System.String)fieldValue; break;
			case 19: this.trigger = (System.String)fieldValue; break;
			case 20: this.device_type = (System.String)fieldValue; break;
			// Positions past 20 throw before any assignment, leaving the record as it was.
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		/// <summary>
		/// Builds a text dump: the helper's output for this record, then one name=[value] line per
		/// open field. A null trigger prints as "trigger=[]" because AppendFormat writes null as
		/// empty text.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			builder.Append(AnalyticEventUtils.CommonDataToString(this));
			builder.AppendFormat("panel_name=[{0}]\n", this.panel_name);
			builder.AppendFormat("rating_IID=[{0}]\n", this.rating_IID);
			builder.AppendFormat("trigger=[{0}]\n", this.trigger);
			builder.AppendFormat("device_type=[{0}]\n", this.device_type);
			return builder.ToString();
		}
	}
}
