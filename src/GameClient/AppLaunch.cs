/*
 * Holds one app-launch analytics record as thirty typed fields and exposes them to the Avro
 * specific serializer. The static schema lists the fields in order, and Get and Put map each
 * zero-based position in that list to one property. The schema order, the switch cases and the
 * field set therefore have to change together. The first seventeen fields, user_id through
 * EventName, match those of the other event records here, and positions 17 to 29 hold the
 * launch-specific fields. ToString prints the shared part through AnalyticEventUtils and then
 * appends the launch-specific fields.
 */
namespace GameClient {
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	public class AppLaunch : ISpecificRecord, IAnalyticEvent, ICommonEventData {
		/// <summary>
		/// Parsed once, when the type is first used, and shared by every instance through the
		/// Schema property; a malformed string would make that first use fail with a
		/// TypeInitializationException. leige_id and allegiance_id are the only fields declared as
		/// a union with null, so they are the only strings the schema allows to be null.
		/// </summary>
		public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"AppLaunch\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"idfa\",\"type\":\"string\"},{\"name\":\"idfv\",\"type\":\"string\"},{\"name\":\"android_adid\",\"type\":\"string\"},{\"name\":\"client_build\",\"type\":\"string\"},{\"name\":\"device_type\",\"type\":\"string\"},{\"name\":\"client_timezone\",\"type\":\"string\"},{\"name\":\"device_culture\",\"type\":\"string\"},{\"name\":\"app_language\",\"type\":\"string\"},{\"name\":\"device_os\",\"type\":\"string\"},{\"name\":\"apple_model\",\"type\":\"string\"},{\"name\":\"android_model\",\"type\":\"string\"},{\"name\":\"push_notifications\",\"type\":\"boolean\"},{\"name\":\"device_id\",\"type\":\"string\"}]}");
		/// <summary>
		/// Backing fields keep their C# defaults (null, 0, false) until a setter or Put assigns
		/// them; nothing in this class validates or fills them.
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
		private string _device_id;
		/// <summary>
		/// Returns the shared static schema, so all AppLaunch instances report the same object, and
		/// its field order is what the positions in Get and Put refer to.
		/// </summary>
		public virtual Schema Schema {
			get {
				return AppLaunch._SCHEMA;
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
		/// One of the two properties whose schema type is a union of null and string, so null is a
		/// valid value here.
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
		public string idfa {
			get {
				return this._idfa;
			}
			set {
				this._idfa = value;
			}
		}
		public string idfv {
			get {
				return this._idfv;
			}
			set {
				this._idfv = value;
			}
		}
		public string android_adid {
			get {
				return this._android_adid;
			}
			set {
				this._android_adid = value;
			}
		}
		public string client_build {
			get {
				return this._client_build;
			}
			set {
				this._client_build = value;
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
		public string client_timezone {
			get {
				return this._client_timezone;
			}
			set {
				this._client_timezone = value;
			}
		}
		public string device_culture {
			get {
				return this._device_culture;
			}
			set {
				this._device_culture = value;
			}
		}
		public string app_language {
			get {
				return this._app_language;
			}
			set {
				this._app_language = value;
			}
		}
		public string device_os {
			get {
				return this._device_os;
			}
			set {
				this._device_os = value;
			}
		}
		public string apple_model {
			get {
				return this._apple_model;
			}
			set {
				this._apple_model = value;
			}
		}
		public string android_model {
			get {
				return this._android_model;
			}
			set {
				this._android_model = value;
			}
		}
		public bool push_notifications {
			get {
				return this._push_notifications;
			}
			set {
				this._push_notifications = value;
			}
		}
		public string device_id {
			get {
				return this._device_id;
			}
			set {
				this._device_id = value;
			}
		}
		/// <summary>
		/// Returns the value at a schema position as object, boxing the int, long and bool fields;
		/// for example, Get(4) yields player_power as a boxed long, and Get(10) may yield null. The
		/// case numbers must follow the order of the fields array in _SCHEMA.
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
			case 17: return this.idfa;
			case 18: return this.idfv;
			case 19: return this.android_adid;
			case 20: return this.client_build;
			case 21: return this.device_type;
			case 22: return this.client_timezone;
			case 23: return this.device_culture;
			case 24: return this.app_language;
			case 25: return this.device_os;
			case 26: return this.apple_model;
			case 27: return this.android_model;
			case 28: return this.push_notifications;
			// device_id at position 29 is the last entry; a new field would take position 30 here,
			// in Put and in the schema.
			case 29: return this.device_id;
			// Any position outside 0 to 29 throws; for instance, Get(30) raises
			// AvroRuntimeException with the text Bad index 30 in Get().
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Assigns a schema position from an object through the property setter. Each value-type
		/// case unboxes, which needs a boxed value of exactly that type: Put(1, 5L) stores 5 in
		/// client_timestamp, but Put(1, 5) with a boxed int throws InvalidCastException, and a null
		/// at any int, long or bool position throws NullReferenceException.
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
			// Casting null to string succeeds, so the two nullable union fields accept null here.
			case 10: this.leige_id = (System.String)fieldValue; break;
			case 11: this.allegiance_id = (System.String)fieldValue; break;
			case 12: this.dedupe_index = (System.Int32)fieldValue; break;
			case 13: this.sop_name = (System.String)fieldValue; break;
			case 14: this.data_version = (System.String)fieldValue; break;
			case 15: this.build_version = (System.String)fieldValue; break;
			case 16: this.EventName = (System.String)fieldValue; break;
			case 17: this.idfa = (System.String)fieldValue; break;
			case 18: this.idfv = (System.String)fieldValue; break;
			case 19: this.android_adid = (System.String)fieldValue; break;
			case 20: this.client_build = (System.String)fieldValue; break;
			case 21: this.device_type = (System.String)fieldValue; break;
			case 22: this.client_timezone = (System.String)fieldValue; break;
			case 23: this.device_culture = (System.String)fieldValue; break;
			case 24: this.app_language = (System.String)fieldValue; break;
			case 25: this.device_os = (System.String)fieldValue; break;
			case 26: this.apple_model = (System.String)fieldValue; break;
			case 27: this.android_model = (System.String)fieldValue; break;
			case 28: this.push_notifications = (System.Boolean)fieldValue; break;
			case 29: this.device_id = (System.String)fieldValue; break;
			// Positions above 29 or below 0 throw AvroRuntimeException before any assignment,
			// which leaves every field unchanged.
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		/// <summary>
		/// Builds a multi-line text dump: first the result of CommonDataToString for this record,
		/// then one name=[value] line for each launch-specific field, each line ending in a
		/// newline.
		/// </summary>
		public override string ToString() {
			StringBuilder buffer = new StringBuilder();
			buffer.Append(AnalyticEventUtils.CommonDataToString(this));
			buffer.Append(string.Format("idfa=[{0}]\n", this.idfa.ToString()));
			buffer.Append(string.Format("idfv=[{0}]\n", this.idfv.ToString()));
			buffer.Append(string.Format("android_adid=[{0}]\n", this.android_adid.ToString()));
			buffer.Append(string.Format("client_build=[{0}]\n", this.client_build));
			buffer.Append(string.Format("device_type=[{0}]\n", this.device_type));
			buffer.Append(string.Format("client_timezone=[{0}]\n", this.client_timezone));
			buffer.Append(string.Format("device_culture=[{0}]\n", this.device_culture));
			buffer.Append(string.Format("app_language=[{0}]\n", this.app_language));
			buffer.Append(string.Format("device_os=[{0}]\n", this.device_os));
			// android_model is printed before apple_model, the reverse of their schema positions
			// 26 and 27, so the text order does not follow the field order at this point.
			buffer.Append(string.Format("android_model=[{0}]\n", this.android_model));
			buffer.Append(string.Format("apple_model=[{0}]\n", this.apple_model));
			// push_notifications is a bool, so it formats as True or False.
			buffer.Append(string.Format("push_notifications=[{0}]\n", this.push_notifications));
			buffer.Append(string.Format("device_id=[{0}]\n", this.device_id));
			return buffer.ToString();
		}
	}
}
