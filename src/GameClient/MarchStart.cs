/*
 * Carries one march-start analytics event as an Avro specific record of thirty-eight fields. One
 * parsed schema is shared by every instance, and Get and Put map schema positions 0 to 37 onto
 * those fields. Avro's specific reader and writer read the layout from Schema and then call Put or
 * Get by position, so the switch cases and the fields array in _SCHEMA must keep the same order.
 * Positions 0 to 16 are the common block shared with the other records here, and 17 to 37 hold the
 * march values, including a map of troop counts and several float and timestamp fields. ToString
 * delegates entirely to two AnalyticEventUtils helpers.
 */
namespace GameClient {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Besides ICommonEventData it implements ICommonMarchEventData, and ToString passes the
	/// instance to AnalyticEventUtils.CommonMarchDataToString as well as CommonDataToString. It is
	/// the only record in this set that implements the march interface.
	/// </summary>
	public class MarchStart : ISpecificRecord, IAnalyticEvent, ICommonEventData, ICommonMarchEventData {
		/// <summary>
		/// Until assigned, strings and marching_troops are null, numbers 0, flags false, and the
		/// nullable fields have no value; Get returns those defaults unchanged.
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
		private string _march_iid;
		/// <summary>
		/// destination_x and destination_y are int here and in this schema, unlike the long
		/// destination fields of MapTeleport.
		/// </summary>
		private int _destination_x;
		private int _destination_y;
		/// <summary>
		/// destination_defname, destination_iid and group_allegiance are unions with null in the
		/// schema, as are leige_id and allegiance_id. march_iid and march_type are plain strings
		/// there.
		/// </summary>
		private string _destination_defname;
		/// <summary>
		/// sop_shield is a nullable long whose schema field is a null/long union with a
		/// timestamp-millis annotation beside it, and an absent value is stored as null.
		/// </summary>
		private long? _sop_shield;
		/// <summary>
		/// The float fields map to Avro float, which is 32-bit, so they hold single-precision
		/// values, and Put requires a boxed float rather than a boxed double.
		/// </summary>
		private float _march_distance;
		private float _march_speed;
		private string _march_type;
		private string _destination_iid;
		private int _destination_level;
		/// <summary>
		/// The only nullable int, matching the null/int union at position 27.
		/// </summary>
		private int? _destination_keep_level;
		private string _group_allegiance;
		private int _march_capacity;
		private int _marching_total;
		/// <summary>
		/// Matches the Avro map of int values at position 31, keyed by string. Put stores the
		/// dictionary reference it is given and Get returns that same reference, so later changes
		/// made by a caller show up in the record.
		/// </summary>
		private Dictionary<string, int> _marching_troops;
		/// <summary>
		/// march_start_ts and march_end_ts, like client_timestamp, are longs annotated
		/// timestamp-millis in the schema. Nothing here checks that the end comes after the start.
		/// </summary>
		private long _march_start_ts;
		private long _march_end_ts;
		private float _buff_marching_speed;
		private float _buff_marching_capacity;
		private long _stamina_consumed;
		private long _stamina_available;
		/// <summary>
		/// Parsed once on first use of the type and then shared, and the order of its fields array
		/// fixes the positions in Get and Put. A parse failure here would throw from the static
		/// initializer and leave the type unusable.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"MarchStart\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"march_iid\",\"type\":\"string\"},{\"name\":\"destination_x\",\"type\":\"int\"},{\"name\":\"destination_y\",\"type\":\"int\"},{\"name\":\"destination_defname\",\"type\":[\"null\",\"string\"]},{\"name\":\"sop_shield\",\"type\":[\"null\",\"long\"],\"logicalType\":\"timestamp-millis\"},{\"name\":\"march_distance\",\"type\":\"float\"},{\"name\":\"march_speed\",\"type\":\"float\"},{\"name\":\"march_type\",\"type\":\"string\"},{\"name\":\"destination_iid\",\"type\":[\"null\",\"string\"]},{\"name\":\"destination_level\",\"type\":\"int\"},{\"name\":\"destination_keep_level\",\"type\":[\"null\",\"int\"]},{\"name\":\"group_allegiance\",\"type\":[\"null\",\"string\"]},{\"name\":\"march_capacity\",\"type\":\"int\"},{\"name\":\"marching_total\",\"type\":\"int\"},{\"name\":\"marching_troops\",\"type\":{\"type\":\"map\",\"values\":\"int\"}},{\"name\":\"march_start_ts\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"march_end_ts\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"buff_marching_speed\",\"type\":\"float\"},{\"name\":\"buff_marching_capacity\",\"type\":\"float\"},{\"name\":\"stamina_consumed\",\"type\":\"long\"},{\"name\":\"stamina_available\",\"type\":\"long\"}]}");
		/// <summary>
		/// Every instance returns the same static _SCHEMA object, so reassigning that public field
		/// changes what all records report.
		/// </summary>
		public virtual Schema Schema {
			get {
				return MarchStart._SCHEMA;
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
		public long? sop_shield {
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
		public int? destination_keep_level {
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
		/// <summary>
		/// Boxes the field at a schema position for the writer; nullable fields with no value come
		/// back as null, and position 31 returns the live dictionary. Positions outside 0 to 37,
		/// such as 38, throw AvroRuntimeException with text like Bad index 38 in Get().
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
				case 17: return this.march_iid;
				case 18: return this.destination_x;
				case 19: return this.destination_y;
				case 20: return this.destination_defname;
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
				case 31: return this.marching_troops;
				case 32: return this.march_start_ts;
				case 33: return this.march_end_ts;
				case 34: return this.buff_marching_speed;
				case 35: return this.buff_marching_capacity;
				case 36: return this.stamina_consumed;
				case 37: return this.stamina_available;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Assigns a value from the reader by position through unboxing casts, so the runtime type
		/// must match. Put(22, 12.5f) sets march_distance, but Put(22, 12.5) with a boxed double
		/// throws InvalidCastException. Null for an int, long, float or bool field throws
		/// NullReferenceException, while strings, the two nullable fields and the map accept null.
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
				case 17: this.march_iid = (System.String)fieldValue; break;
				case 18: this.destination_x = (System.Int32)fieldValue; break;
				case 19: this.destination_y = (System.Int32)fieldValue; break;
				case 20: this.destination_defname = (System.String)fieldValue; break;
				// A null here leaves sop_shield without a value, and a boxed long sets it.
				case 21: this.sop_shield = (System.Nullable<System.Int64>)fieldValue; break;
				case 22: this.march_distance = (System.Single)fieldValue; break;
				case 23: this.march_speed = (System.Single)fieldValue; break;
				case 24: this.march_type = (System.String)fieldValue; break;
				case 25: this.destination_iid = (System.String)fieldValue; break;
				case 26: this.destination_level = (System.Int32)fieldValue; break;
				case 27: this.destination_keep_level = (System.Nullable<System.Int32>)fieldValue; break;
				case 28: this.group_allegiance = (System.String)fieldValue; break;
				case 29: this.march_capacity = (System.Int32)fieldValue; break;
				case 30: this.marching_total = (System.Int32)fieldValue; break;
				// The cast accepts only a Dictionary<string, int> or a type derived from it, and
				// any other object throws InvalidCastException. The instance is kept as given
				// rather than copied.
				case 31: this.marching_troops = (Dictionary<System.String, System.Int32>)fieldValue; break;
				case 32: this.march_start_ts = (System.Int64)fieldValue; break;
				case 33: this.march_end_ts = (System.Int64)fieldValue; break;
				case 34: this.buff_marching_speed = (System.Single)fieldValue; break;
				case 35: this.buff_marching_capacity = (System.Single)fieldValue; break;
				case 36: this.stamina_consumed = (System.Int64)fieldValue; break;
				case 37: this.stamina_available = (System.Int64)fieldValue; break;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		
		/// <summary>
		/// Concatenates the common block text and the march block text from the two
		/// AnalyticEventUtils helpers, adding no separator of its own. What appears for the march
		/// fields depends entirely on CommonMarchDataToString.
		/// </summary>
		public override string ToString(){
	        var str = new StringBuilder();
	        str.Append(AnalyticEventUtils.CommonDataToString(this));
	        str.Append(AnalyticEventUtils.CommonMarchDataToString(this));
	        return str.ToString();
	    }
	}
}
