/*
 * Carries one teleport analytics event as an Avro specific record, with twenty-five typed fields.
 * One parsed schema is shared by every instance, and Get and Put map schema positions 0 to 24 onto
 * those fields. An Avro reader or writer takes the layout from Schema and then calls Put or Get by
 * position, so each switch case must line up with the field order in the JSON of _SCHEMA.
 * Positions 0 to 16 are the same common block the other records here carry, and 17 to 24 are this
 * event's own values. ToString prints the common block through AnalyticEventUtils and then this
 * event's own eight fields.
 */
namespace GameClient {
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// ISpecificRecord is the contract Avro's specific reader and writer use (Schema, Get, Put).
	/// Adding a field means adding it at the same position in the schema JSON, the backing fields,
	/// Get and Put.
	/// </summary>
	public class MapTeleport : ISpecificRecord, IAnalyticEvent, ICommonEventData {
		/// <summary>
		/// Until a property or Put assigns them, strings are null, numbers 0, flags false, and the
		/// three long? fields have no value. Get returns those defaults as they are.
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
		/// leige_id and allegiance_id are the only string fields given a null branch in the schema;
		/// every other string is declared there as a plain string.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		/// <summary>
		/// The destination fields are long here and in the schema, while MarchStart declares its
		/// destination_x and destination_y as int.
		/// </summary>
		private long _destination_x;
		private long _destination_y;
		private long _destination_mapid;
		private string _teleport_defname;
		private bool _buy_and_use;
		/// <summary>
		/// These three long? fields match the null/long unions at positions 22 to 24, and an absent
		/// value travels as null.
		/// </summary>
		private long? _static_curr_gold;
		private long? _paid_curr_freegold;
		private long? _paid_curr_paidgold;
		/// <summary>
		/// Parsed once when the type is first used and then shared, and the order of the fields
		/// array sets the positions Get and Put switch on. If the JSON failed to parse,
		/// Schema.Parse would throw inside the static initializer and the type would surface a
		/// TypeInitializationException on use.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"MapTeleport\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"destination_x\",\"type\":\"long\"},{\"name\":\"destination_y\",\"type\":\"long\"},{\"name\":\"destination_mapid\",\"type\":\"long\"},{\"name\":\"teleport_defname\",\"type\":\"string\"},{\"name\":\"buy_and_use\",\"type\":\"boolean\"},{\"name\":\"static_curr_gold\",\"type\":[\"null\",\"long\"]},{\"name\":\"paid_curr_freegold\",\"type\":[\"null\",\"long\"]},{\"name\":\"paid_curr_paidgold\",\"type\":[\"null\",\"long\"]}]}");
		/// <summary>
		/// Returns the static _SCHEMA, so all instances report the same object. Because that field
		/// is public and not readonly, assigning it changes the schema every record reports.
		/// </summary>
		public virtual Schema Schema {
			get {
				return MapTeleport._SCHEMA;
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
		public long destination_x {
			get {
				return this._destination_x;
			}
			set {
				this._destination_x = value;
			}
		}
		public long destination_y {
			get {
				return this._destination_y;
			}
			set {
				this._destination_y = value;
			}
		}
		public long destination_mapid {
			get {
				return this._destination_mapid;
			}
			set {
				this._destination_mapid = value;
			}
		}
		public string teleport_defname {
			get {
				return this._teleport_defname;
			}
			set {
				this._teleport_defname = value;
			}
		}
		public bool buy_and_use {
			get {
				return this._buy_and_use;
			}
			set {
				this._buy_and_use = value;
			}
		}
		public long? static_curr_gold {
			get {
				return this._static_curr_gold;
			}
			set {
				this._static_curr_gold = value;
			}
		}
		public long? paid_curr_freegold {
			get {
				return this._paid_curr_freegold;
			}
			set {
				this._paid_curr_freegold = value;
			}
		}
		public long? paid_curr_paidgold {
			get {
				return this._paid_curr_paidgold;
			}
			set {
				this._paid_curr_paidgold = value;
			}
		}
		/// <summary>
		/// Boxes the field at the given schema position for the Avro writer, and a long? with no
		/// value comes back as null. Any position outside 0 to 24, such as 25 or -1, throws
		/// AvroRuntimeException with a message like Bad index 25 in Get().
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
				case 17: return this.destination_x;
				case 18: return this.destination_y;
				case 19: return this.destination_mapid;
				case 20: return this.teleport_defname;
				case 21: return this.buy_and_use;
				case 22: return this.static_curr_gold;
				case 23: return this.paid_curr_freegold;
				case 24: return this.paid_curr_paidgold;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Stores a value from the Avro reader at the given position. The casts unbox, so the boxed
		/// type must match exactly: Put(1, 5L) sets client_timestamp, while Put(1, 5) with a boxed
		/// int throws InvalidCastException. Passing null for any int, long or bool field throws
		/// NullReferenceException, while strings and the long? fields accept null.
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
				case 17: this.destination_x = (System.Int64)fieldValue; break;
				case 18: this.destination_y = (System.Int64)fieldValue; break;
				case 19: this.destination_mapid = (System.Int64)fieldValue; break;
				case 20: this.teleport_defname = (System.String)fieldValue; break;
				case 21: this.buy_and_use = (System.Boolean)fieldValue; break;
				// Casting to Nullable<long> lets null clear the value, so Put(22, null) leaves
				// static_curr_gold without a value.
				case 22: this.static_curr_gold = (System.Nullable<System.Int64>)fieldValue; break;
				case 23: this.paid_curr_freegold = (System.Nullable<System.Int64>)fieldValue; break;
				case 24: this.paid_curr_paidgold = (System.Nullable<System.Int64>)fieldValue; break;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
	
		/// <summary>
		/// Builds a readable dump in three parts: the common block text from
		/// AnalyticEventUtils.CommonDataToString, then a line break, then one name=[value] entry
		/// per teleport field in schema order from position 17.
		/// </summary>
		public override string ToString(){
	        var str = new StringBuilder();
	        str.Append(AnalyticEventUtils.CommonDataToString(this));
	        str.AppendLine();
	        // The format string ends in \n and AppendLine adds Environment.NewLine after it, so
	        // every entry is followed by an empty line in the output.
	        str.AppendLine(string.Format("destination_x=[{0}]\n", destination_x));
	        str.AppendLine(string.Format("destination_y=[{0}]\n", destination_y));
	        str.AppendLine(string.Format("destination_mapid=[{0}]\n", destination_mapid));
	        str.AppendLine(string.Format("teleport_defname=[{0}]\n", teleport_defname));
	        str.AppendLine(string.Format("buy_and_use=[{0}]\n", buy_and_use));
	        // A long? with no value is passed as null and formats as empty brackets, giving
	        // static_curr_gold=[].
	        str.AppendLine(string.Format("static_curr_gold=[{0}]\n", static_curr_gold));
	        str.AppendLine(string.Format("paid_curr_freegold=[{0}]\n", paid_curr_freegold));
	        str.AppendLine(string.Format("paid_curr_paidgold=[{0}]\n", paid_curr_paidgold));
	        return str.ToString();
	    }
	
	}
}
