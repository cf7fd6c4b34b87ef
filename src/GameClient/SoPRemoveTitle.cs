/*
 * Holds one analytics record for a title removal as an Avro specific record, twenty-two fields in
 * all. It carries the same seventeen common fields as the other records here, then sop_def,
 * target_player_id, removal_type, title_def and a title_buffs map. Serialization goes through
 * Schema plus positional Get and Put, whose indexes 0 to 21 must follow the field order in
 * _SCHEMA. The map at index 21 is passed by reference in both directions. ToString joins the
 * common block from a helper with the removal fields and a stringified buff map.
 */
namespace GameClient
{
	using System.Linq;

	/// <summary>
	/// With no constructor, every string starts null and title_buffs starts null, so callers must
	/// assign the map before the record is written.
	/// </summary>
	public class SoPRemoveTitle : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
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
		/// The four strings from here to _title_def occupy schema positions 17 to 20, and the map
		/// follows at 21.
		/// </summary>
		private string _sop_def;
		private string _target_player_id;
		private string _removal_type;
		private string _title_def;
		/// <summary>
		/// Keys are strings and values are floats, matching the schema's Avro map of float. Unlike
		/// leige_id, the schema gives this map no null branch.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, float> _title_buffs;

		/// <summary>
		/// Parsed once, on first use of the type. Its fields array fixes the positions in Get and
		/// Put: removal_type is the twentieth entry, so it is case 19, and title_buffs, the last,
		/// is case 21.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""SoPRemoveTitle"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""sop_def"",""type"":""string""},{""name"":""target_player_id"",""type"":""string""},{""name"":""removal_type"",""type"":""string""},{""name"":""title_def"",""type"":""string""},{""name"":""title_buffs"",""type"":{""type"":""map"",""values"":""float""}}]}");
		public virtual Avro.Schema Schema
		{
			get
			{
				return SoPRemoveTitle._SCHEMA;
			}
		}
		public string user_id
		{
			get
			{
				return _user_id;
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
				return _client_timestamp;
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
				return _keep_level;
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
				return _lord_level;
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
				return _player_power;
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
				return _player_vip_level;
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
				return _vip_active;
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
				return _loc_x;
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
				return _loc_y;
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
				return _loc_k;
			}
			set
			{
				this._loc_k = value;
			}
		}
		/// <summary>
		/// One of the two fields the schema allows to be null.
		/// </summary>
		public string leige_id
		{
			get
			{
				return _leige_id;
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
				return _allegiance_id;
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
				return _dedupe_index;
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
				return _sop_name;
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
				return _data_version;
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
				return _build_version;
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
				return _EventName;
			}
			set
			{
				this._EventName = value;
			}
		}
		public string sop_def
		{
			get
			{
				return _sop_def;
			}
			set
			{
				this._sop_def = value;
			}
		}
		public string target_player_id
		{
			get
			{
				return _target_player_id;
			}
			set
			{
				this._target_player_id = value;
			}
		}
		public string removal_type
		{
			get
			{
				return _removal_type;
			}
			set
			{
				this._removal_type = value;
			}
		}
		public string title_def
		{
			get
			{
				return _title_def;
			}
			set
			{
				this._title_def = value;
			}
		}
		/// <summary>
		/// The setter keeps the caller's dictionary reference, so later changes the caller makes to
		/// that dictionary are visible through this record, and the getter hands out the same
		/// reference.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, float> title_buffs
		{
			get
			{
				return _title_buffs;
			}
			set
			{
				this._title_buffs = value;
			}
		}
		/// <summary>
		/// Returns the property at a zero-based schema position, boxing value types. Positions
		/// outside 0 to 21 throw AvroRuntimeException.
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
			case 17: return this.sop_def;
			case 18: return this.target_player_id;
			case 19: return this.removal_type;
			case 20: return this.title_def;
			// Returns the stored dictionary itself rather than a copy, or null if it was never
			// set.
			case 21: return this.title_buffs;
			default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Stores by position through casts, so each value must already have the declared type.
		/// Null for an int, long or bool position throws NullReferenceException, and a mismatched
		/// boxed numeric type throws InvalidCastException.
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
			case 17: this.sop_def = (System.String)fieldValue; break;
			case 18: this.target_player_id = (System.String)fieldValue; break;
			case 19: this.removal_type = (System.String)fieldValue; break;
			case 20: this.title_def = (System.String)fieldValue; break;
			// The object must be a Dictionary<string, float> or derive from it; another
			// IDictionary implementation throws InvalidCastException, while null is accepted and
			// stored.
			case 21: this.title_buffs = (System.Collections.Generic.Dictionary<string, float>)fieldValue; break;
			default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Appends the removal fields after the shared block from
		/// AnalyticEventUtils.CommonDataToString. Each entry gets a trailing \n plus the newline
		/// from AppendLine.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(global::AnalyticEventUtils.CommonDataToString(this));
			sb.AppendLine(string.Format("sop_def=[{0}]\n", this.sop_def));
			sb.AppendLine(string.Format("target_player_id=[{0}]\n", this.target_player_id));
			sb.AppendLine(string.Format("removal_type=[{0}]\n", this.removal_type));
			sb.AppendLine(string.Format("title_def=[{0}]\n", this.title_def));
			// The map goes through GameShared.DictionaryExtensions.Stringify because formatting a
			// Dictionary directly with string.Format would print only its type name.
			sb.AppendLine(string.Format("title_buffs=[{0}]\n", GameShared.DictionaryExtensions.Stringify<string, float>(this.title_buffs)));
			return sb.ToString();
		}
	}
}
