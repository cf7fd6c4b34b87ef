/*
 * Carries one code-response event as an Avro specific record with 20 fields. The parsed _SCHEMA
 * sets the order, private fields with public properties hold the values, and Get and Put map
 * positions 0 to 19 onto those properties for Avro's specific reader and writer. Positions 0 to 16
 * repeat the layout of the other event records here, and positions 17 to 19 hold friend_code, the
 * code_accepted flag and error_code. ToString appends those three fields after the
 * AnalyticEventUtils text.
 */
using Avro;
using Avro.Specific;

namespace GameClient{
	public class KingdomCodeResponse : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once and shared across instances. The position of each field in this array is the
		/// index that Get and Put switch on, so the array and both switches change together.
		/// friend_code and error_code are plain strings, without the null branch that leige_id and
		/// allegiance_id have.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""KingdomCodeResponse"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""friend_code"",""type"":""string""},{""name"":""code_accepted"",""type"":""boolean""},{""name"":""error_code"",""type"":""string""}]}");
		/// <summary>
		/// Unset strings are null, unset numbers zero and unset flags false.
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
		private string _friend_code;
		private bool _code_accepted;
		private string _error_code;
		/// <summary>
		/// Every instance returns the same static schema object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return KingdomCodeResponse._SCHEMA;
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
		public string friend_code
		{
			get
			{
				return this._friend_code;
			}
			set
			{
				this._friend_code = value;
			}
		}
		/// <summary>
		/// A plain boolean in the schema; a freshly created instance reports false until this is
		/// set.
		/// </summary>
		public bool code_accepted
		{
			get
			{
				return this._code_accepted;
			}
			set
			{
				this._code_accepted = value;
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
		/// <summary>
		/// Returns the property at the schema position and boxes value types, so Get(18) yields
		/// code_accepted as a boxed bool and Get(19) yields error_code. Indexes outside 0 to 19
		/// reach the default branch.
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
				return this.friend_code;
			case 18:
				return this.code_accepted;
			case 19:
				return this.error_code;
			default:
				// For example, Get(20) throws AvroRuntimeException with the message Bad index 20
				// in Get().
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Each cast is an unboxing conversion that needs the exact boxed type. Put(18, 1) throws
		/// InvalidCastException because a boxed int cannot unbox to bool, and Put(18, null) throws
		/// NullReferenceException; positions 17 and 19 accept null.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0:
				this.user_id = (string)fieldValue;
				break;
			case 1:
				this.client_timestamp = (long)fieldValue;
				break;
			case 2:
				this.keep_level = (int)fieldValue;
				break;
			case 3:
				this.lord_level = (int)fieldValue;
				break;
			case 4:
				this.player_power = (long)fieldValue;
				break;
			case 5:
				this.player_vip_level = (int)fieldValue;
				break;
			case 6:
				this.vip_active = (bool)fieldValue;
				break;
			case 7:
				this.loc_x = (int)fieldValue;
				break;
			case 8:
				this.loc_y = (int)fieldValue;
				break;
			case 9:
				this.loc_k = (long)fieldValue;
				break;
			case 10:
				this.leige_id = (string)fieldValue;
				break;
			case 11:
				this.allegiance_id = (string)fieldValue;
				break;
			case 12:
				this.dedupe_index = (int)fieldValue;
				break;
			case 13:
				this.sop_name = (string)fieldValue;
				break;
			case 14:
				this.data_version = (string)fieldValue;
				break;
			case 15:
				this.build_version = (string)fieldValue;
				break;
			case 16:
				this.EventName = (string)fieldValue;
				break;
			case 17:
				this.friend_code = (string)fieldValue;
				break;
			case 18:
				this.code_accepted = (bool)fieldValue;
				break;
			case 19:
				this.error_code = (string)fieldValue;
				break;
			default:
				// Rejects indexes outside 0 to 19 in the same way as Get, with Put() in the
				// message.
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		
		/// <summary>
		/// Builds a readable dump rather than an Avro encoding, from the
		/// AnalyticEventUtils.CommonDataToString text plus the three response fields.
		/// </summary>
		public override string ToString(){
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			
			
			// These format strings carry no \n of their own, so AppendLine ends each entry with
			// just Environment.NewLine. A null friend_code prints as friend_code=[].
			sb.AppendLine(string.Format("friend_code=[{0}]", this.friend_code));

			// code_accepted formats as True or False.
			sb.AppendLine(string.Format("code_accepted=[{0}]", this.code_accepted));

			sb.AppendLine(string.Format("error_code=[{0}]", this.error_code));

			return sb.ToString();
		}
	}
}
