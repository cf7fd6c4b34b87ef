/*
 * Holds an application-paused analytics record that carries only the seventeen fields shared with
 * AppLaunch and ApplicationHeartbeat, with no event-specific data. The static schema fixes the
 * field order, and Get and Put map positions 0 to 16 onto the properties for the Avro serializer.
 * ToString leaves all of its output to AnalyticEventUtils.CommonDataToString.
 */
namespace GameClient {
	using System;
	using Avro;
	using Avro.Specific;
	
	public class ApplicationPaused : ISpecificRecord, IAnalyticEvent, ICommonEventData {
		/// <summary>
		/// Parsed once, when the type is first used. The field list and its order are the same as
		/// the first seventeen entries of the other two event schemas; only the record name
		/// differs.
		/// </summary>
		public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"ApplicationPaused\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"}]}");
		/// <summary>
		/// Fields hold C# defaults until set; the two nullable-union strings, _leige_id and
		/// _allegiance_id, may stay null as valid values.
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
		/// <summary>
		/// Every instance returns the same static schema object.
		/// </summary>
		public virtual Schema Schema {
			get {
				return ApplicationPaused._SCHEMA;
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
		/// <summary>
		/// Its schema type is a union of null and string, so null is an allowed value, unlike the
		/// other string fields.
		/// </summary>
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
		/// <summary>
		/// Returns a field by schema position, boxed for the int, long and bool entries; for
		/// example, Get(6) gives vip_active as a boxed bool, and Get(16) gives EventName.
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
			// Position 16 is the last one, so Get(17) throws AvroRuntimeException with the text
			// Bad index 17 in Get(). Position 17 is where the heartbeat and app-launch records
			// continue with their own fields.
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Writes a field by schema position through its setter. Value-type positions need an exact
		/// boxed type: Put(9, 42L) stores 42 in loc_k, while Put(9, 42) with a boxed int throws
		/// InvalidCastException, and Put(9, null) throws NullReferenceException.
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
			// Casting null to string succeeds, so Put(10, null) clears leige_id.
			case 10: this.leige_id = (System.String)fieldValue; break;
			case 11: this.allegiance_id = (System.String)fieldValue; break;
			case 12: this.dedupe_index = (System.Int32)fieldValue; break;
			case 13: this.sop_name = (System.String)fieldValue; break;
			case 14: this.data_version = (System.String)fieldValue; break;
			case 15: this.build_version = (System.String)fieldValue; break;
			case 16: this.EventName = (System.String)fieldValue; break;
			// An invalid position throws before any assignment, so the record is left as it was.
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		/// <summary>
		/// The text is exactly what CommonDataToString produces for this record, because there are
		/// no extra fields to append.
		/// </summary>
		public override string ToString() {
			return AnalyticEventUtils.CommonDataToString(this);
		}
	}
}
