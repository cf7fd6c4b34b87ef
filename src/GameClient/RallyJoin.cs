/*
 * Holds one rally-join analytic event as an Avro specific record of 42 fields, in the order set by
 * the parsed schema string. Avro serialization reaches the data through the Schema property and
 * the position-indexed Get and Put. Game code reads and writes the same backing fields through the
 * named properties. Get and Put must use the same position for each field as the schema's fields
 * array, because a shifted case moves a value into another column without any error. ToString
 * builds a text dump from two shared helpers and then adds the four rally fields.
 */
namespace GameClient {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Holds data only: every property is a plain get/set over its own private field with no
	/// checks. A new instance therefore holds null strings, zero numbers, false and a null
	/// dictionary until each field is set.
	/// </summary>
	public class RallyJoin : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData, ICommonMarchEventData {
		/// <summary>
		/// Parsed once, when the type is first used; a malformed string surfaces as a
		/// TypeInitializationException on that first access. Fields are listed in the order Get and
		/// Put index them, 0 through 41. The logicalType keys sit on the field objects rather than
		/// inside the type, so the parsed types stay plain long, matching the long properties and
		/// the Int64 casts in Put.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"RallyJoin\",\"namespace\":\"GameClient\",\"fields\":[" +
				"{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"}," +
				"{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"}," +
				"{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"}," +
				"{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]}," +
				"{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"}," +
				"{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"}," +
				"{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"march_iid\",\"type\":\"string\"},{\"name\":\"destination_x\",\"type\":\"int\"}," +
				"{\"name\":\"destination_y\",\"type\":\"int\"},{\"name\":\"destination_defname\",\"type\":[\"null\",\"string\"]}," +
				"{\"name\":\"sop_shield\",\"type\":[\"null\",\"long\"],\"logicalType\":\"timestamp-millis\"}," +
				"{\"name\":\"march_distance\",\"type\":\"float\"},{\"name\":\"march_speed\",\"type\":\"float\"},{\"name\":\"march_type\",\"type\":\"string\"}," +
				"{\"name\":\"destination_iid\",\"type\":[\"null\",\"string\"]},{\"name\":\"destination_level\",\"type\":\"int\"}," +
				"{\"name\":\"destination_keep_level\",\"type\":[\"null\",\"int\"]},{\"name\":\"group_allegiance\",\"type\":[\"null\",\"string\"]}," +
				"{\"name\":\"march_capacity\",\"type\":\"int\"},{\"name\":\"marching_total\",\"type\":\"int\"}," +
				"{\"name\":\"marching_troops\",\"type\":{\"type\":\"map\",\"values\":\"int\"}}," +
				"{\"name\":\"march_start_ts\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"}," +
				"{\"name\":\"march_end_ts\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"}," +
				"{\"name\":\"buff_marching_speed\",\"type\":\"float\"},{\"name\":\"buff_marching_capacity\",\"type\":\"float\"}," +
				"{\"name\":\"stamina_consumed\",\"type\":\"long\"},{\"name\":\"stamina_available\",\"type\":\"long\"}," +
				"{\"name\":\"rally_id\",\"type\":\"long\"},{\"name\":\"rally_slots\",\"type\":\"long\"}," +
				"{\"name\":\"rally_slots_remaining\",\"type\":\"long\"},{\"name\":\"rally_delay_remaining\",\"type\":\"long\"}]}");
		/// <summary>
		/// Backing fields follow schema order. For string fields whose schema type has no null
		/// branch, such as this one, a null value has no matching branch in the schema.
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
		/// Declared in the schema as a union of null and string, so unlike user_id a null here fits
		/// the schema.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private string _march_iid;
		private int _destination_x;
		private int _destination_y;
		private string _destination_defname;
		/// <summary>
		/// Nullable because the schema union is null or long. Put's cast to Nullable&lt;long&gt;
		/// accepts a null fieldValue and stores it as no value.
		/// </summary>
		private Nullable<long> _sop_shield;
		private float _march_distance;
		private float _march_speed;
		private string _march_type;
		private string _destination_iid;
		private int _destination_level;
		/// <summary>
		/// Nullable for the same reason as sop_shield: the schema union is null or int.
		/// </summary>
		private Nullable<int> _destination_keep_level;
		private string _group_allegiance;
		private int _march_capacity;
		private int _marching_total;
		/// <summary>
		/// Avro map keys are always strings, so the schema types only the values, as int. Put
		/// stores whatever dictionary reference it receives, so later changes to that dictionary
		/// show through this record.
		/// </summary>
		private Dictionary<string, int> _marching_troops;
		private long _march_start_ts;
		private long _march_end_ts;
		private float _buff_marching_speed;
		private float _buff_marching_capacity;
		private long _stamina_consumed;
		private long _stamina_available;
		private long _rally_id;
		private long _rally_slots;
		private long _rally_slots_remaining;
		private long _rally_delay_remaining;
		/// <summary>
		/// Hands the Avro reader and writer the field order and types. Every instance returns the
		/// same static schema object.
		/// </summary>
		public virtual Schema Schema {
			get {
				return RallyJoin._SCHEMA;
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
		public string march_iid {
			get {
				return this._march_iid;
			}
			set {
				this._march_iid = value;
			}
		}
		public int destination_x {
			get {
				return this._destination_x;
			}
			set {
				this._destination_x = value;
			}
		}
		public int destination_y {
			get {
				return this._destination_y;
			}
			set {
				this._destination_y = value;
			}
		}
		public string destination_defname {
			get {
				return this._destination_defname;
			}
			set {
				this._destination_defname = value;
			}
		}
		public Nullable<long> sop_shield {
			get {
				return this._sop_shield;
			}
			set {
				this._sop_shield = value;
			}
		}
		public float march_distance {
			get {
				return this._march_distance;
			}
			set {
				this._march_distance = value;
			}
		}
		public float march_speed {
			get {
				return this._march_speed;
			}
			set {
				this._march_speed = value;
			}
		}
		public string march_type {
			get {
				return this._march_type;
			}
			set {
				this._march_type = value;
			}
		}
		public string destination_iid {
			get {
				return this._destination_iid;
			}
			set {
				this._destination_iid = value;
			}
		}
		public int destination_level {
			get {
				return this._destination_level;
			}
			set {
				this._destination_level = value;
			}
		}
		public Nullable<int> destination_keep_level {
			get {
				return this._destination_keep_level;
			}
			set {
				this._destination_keep_level = value;
			}
		}
		public string group_allegiance {
			get {
				return this._group_allegiance;
			}
			set {
				this._group_allegiance = value;
			}
		}
		public int march_capacity {
			get {
				return this._march_capacity;
			}
			set {
				this._march_capacity = value;
			}
		}
		public int marching_total {
			get {
				return this._marching_total;
			}
			set {
				this._marching_total = value;
			}
		}
		public Dictionary<string, int> marching_troops {
			get {
				return this._marching_troops;
			}
			set {
				this._marching_troops = value;
			}
		}
		public long march_start_ts {
			get {
				return this._march_start_ts;
			}
			set {
				this._march_start_ts = value;
			}
		}
		public long march_end_ts {
			get {
				return this._march_end_ts;
			}
			set {
				this._march_end_ts = value;
			}
		}
		public float buff_marching_speed {
			get {
				return this._buff_marching_speed;
			}
			set {
				this._buff_marching_speed = value;
			}
		}
		public float buff_marching_capacity {
			get {
				return this._buff_marching_capacity;
			}
			set {
				this._buff_marching_capacity = value;
			}
		}
		public long stamina_consumed {
			get {
				return this._stamina_consumed;
			}
			set {
				this._stamina_consumed = value;
			}
		}
		public long stamina_available {
			get {
				return this._stamina_available;
			}
			set {
				this._stamina_available = value;
			}
		}
		public long rally_id {
			get {
				return this._rally_id;
			}
			set {
				this._rally_id = value;
			}
		}
		public long rally_slots {
			get {
				return this._rally_slots;
			}
			set {
				this._rally_slots = value;
			}
		}
		public long rally_slots_remaining {
			get {
				return this._rally_slots_remaining;
			}
			set {
				this._rally_slots_remaining = value;
			}
		}
		public long rally_delay_remaining {
			get {
				return this._rally_delay_remaining;
			}
			set {
				this._rally_delay_remaining = value;
			}
		}
		/// <summary>
		/// Boxes the value at a schema position for the Avro writer. Positions 0-16 are the fields
		/// this record shares, in the same order, with the rating prompt records in this namespace.
		/// Positions 17-41 are specific to this event; for example, Get(38) returns rally_id boxed
		/// as a long.
		/// </summary>
		public virtual object Get(int fieldPos) {
			switch (fieldPos) {
			case 0: return this.user_id;
			// Returned as a plain long; the timestamp-millis annotation does not turn it into a
			// DateTime here.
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
			case 17: return this.march_iid;
			case 18: return this.destination_x;
			case 19: return this.destination_y;
			case 20: return this.destination_defname;
			// A sop_shield with no value boxes to a null object, so a missing shield comes back as
			// null rather than 0.
			case 21: return this.sop_shield;
			case 22: return this.march_distance;
			case 23: return this.march_speed;
			case 24: return this.march_type;
			case 25: return this.destination_iid;
			case 26: return this.destination_level;
			case 27: return this.destination_keep_level;
			case 28: return this.group_allegiance;
			case 29: return this.march_capacity;
			case 30: return this.marching_total;
			// Returns the stored dictionary itself, not a copy.
			case 31: return this.marching_troops;
			case 32: return this.march_start_ts;
			case 33: return this.march_end_ts;
			case 34: return this.buff_marching_speed;
			case 35: return this.buff_marching_capacity;
			case 36: return this.stamina_consumed;
			case 37: return this.stamina_available;
			case 38: return this.rally_id;
			case 39: return this.rally_slots;
			case 40: return this.rally_slots_remaining;
			case 41: return this.rally_delay_remaining;
			// Any position outside 0-41, such as 42 or -1, throws with the index in the message,
			// for example "Bad index 42 in Get()".
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// The Avro reader calls this with values decoded in schema order. Each case unboxes to the
		/// exact CLR type of its schema type, so the position-to-field mapping must mirror Get.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue) {
			switch (fieldPos) {
			// A null passes this cast for any string field, including those whose schema has no
			// null branch.
			case 0: this.user_id = (System.String)fieldValue; break;
			// The unboxing cast needs exactly a boxed Int64. A boxed int throws
			// InvalidCastException, and a null throws NullReferenceException because long is not
			// nullable.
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
			case 17: this.march_iid = (System.String)fieldValue; break;
			case 18: this.destination_x = (System.Int32)fieldValue; break;
			case 19: this.destination_y = (System.Int32)fieldValue; break;
			case 20: this.destination_defname = (System.String)fieldValue; break;
			// Unlike the plain long cases, casting to Nullable<long> turns a null fieldValue into
			// a missing shield instead of throwing.
			case 21: this.sop_shield = (Nullable<System.Int64>)fieldValue; break;
			// The schema float is carried as System.Single, and a boxed double will not unbox to
			// it.
			case 22: this.march_distance = (System.Single)fieldValue; break;
			case 23: this.march_speed = (System.Single)fieldValue; break;
			case 24: this.march_type = (System.String)fieldValue; break;
			case 25: this.destination_iid = (System.String)fieldValue; break;
			case 26: this.destination_level = (System.Int32)fieldValue; break;
			case 27: this.destination_keep_level = (Nullable<System.Int32>)fieldValue; break;
			case 28: this.group_allegiance = (System.String)fieldValue; break;
			case 29: this.march_capacity = (System.Int32)fieldValue; break;
			case 30: this.marching_total = (System.Int32)fieldValue; break;
			// Requires the decoded map as Dictionary<string, int>; any other map type makes the
			// cast throw InvalidCastException.
			case 31: this.marching_troops = (Dictionary<System.String, System.Int32>)fieldValue; break;
			case 32: this.march_start_ts = (System.Int64)fieldValue; break;
			case 33: this.march_end_ts = (System.Int64)fieldValue; break;
			case 34: this.buff_marching_speed = (System.Single)fieldValue; break;
			case 35: this.buff_marching_capacity = (System.Single)fieldValue; break;
			case 36: this.stamina_consumed = (System.Int64)fieldValue; break;
			case 37: this.stamina_available = (System.Int64)fieldValue; break;
			case 38: this.rally_id = (System.Int64)fieldValue; break;
			case 39: this.rally_slots = (System.Int64)fieldValue; break;
			case 40: this.rally_slots_remaining = (System.Int64)fieldValue; break;
			case 41: this.rally_delay_remaining = (System.Int64)fieldValue; break;
			// Positions past 41 throw before anything is assigned, so the record is left
			// unchanged.
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		/// <summary>
		/// Builds a text dump: the output of two helpers, then one name=[value] line for each rally
		/// field, each line ending in a newline.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			// Both helpers receive this record. Only the four rally lines that follow them are
			// formatted in this method.
			builder.Append(AnalyticEventUtils.CommonDataToString(this));
			builder.Append(AnalyticEventUtils.CommonMarchDataToString(this));
			// With rally_id 7, this appends "rally_id=[7]" and a newline. AppendFormat writes a
			// null argument as empty text, so the brackets make an empty value show as [].
			builder.AppendFormat("rally_id=[{0}]\n", this.rally_id);
			builder.AppendFormat("rally_slots=[{0}]\n", this.rally_slots);
			builder.AppendFormat("rally_slots_remaining=[{0}]\n", this.rally_slots_remaining);
			builder.AppendFormat("rally_delay_remaining=[{0}]\n", this.rally_delay_remaining);
			return builder.ToString();
		}
	}
}
