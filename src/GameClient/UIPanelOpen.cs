/*
 * Holds one analytic event record whose twenty-two values Apache Avro writes and reads through the
 * positional Get and Put methods, using a schema parsed once for the class. Positions 0 to 16 are
 * the common block that the other event records in this namespace also carry. Positions 17 to 21
 * describe the panel being opened, the panel shown before it, and a tab. Avro matches values to
 * fields only by position, so the schema string, the Get switch and the Put switch must keep the
 * same field order. ToString prints the shared block through AnalyticEventUtils and then the panel
 * fields, for logging.
 */
namespace GameClient
{
	using System;
	using System.Text;
	using Avro;
	using Avro.IO;
	using Avro.Specific;
	
	public class UIPanelOpen : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once when the class is first used and shared by every instance through the Schema
		/// property. Its field order defines the positions used by Get and Put: user_id is 0,
		/// panel_name 17, tab_name 21. Only leige_id and allegiance_id are unions with null, so
		/// under Avro's rules every other string field needs a non-null value when the record is
		/// written. client_timestamp is carried as a plain long in C#.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""UIPanelOpen"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""panel_name"",""type"":""string""},{""name"":""panel_id"",""type"":""long""},{""name"":""previous_panel_name"",""type"":""string""},{""name"":""previous_panel_id"",""type"":""long""},{""name"":""tab_name"",""type"":""string""}]}");
		/// <summary>
		/// Backing fields in schema order. The class declares no constructor, so strings start null
		/// and numbers start at zero, and each non-union string must be assigned before the record
		/// is written.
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
		private long _panel_id;
		private string _previous_panel_name;
		private long _previous_panel_id;
		private string _tab_name;
		/// <summary>
		/// Returns the static schema rather than a per-instance copy, so Avro sees the same field
		/// layout for every UIPanelOpen.
		/// </summary>
		public virtual Schema Schema
		{
			get { return UIPanelOpen._SCHEMA; }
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
		/// The schema annotates this as timestamp-millis, but the property does no conversion, so
		/// callers must supply the value already in that unit.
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
		/// <summary>
		/// One of the two nullable fields: the schema union lets null be written here, unlike the
		/// other strings.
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
		public string panel_name
		{
			get
			{
				return this._panel_name;
			}
			set
			{
				this._panel_name = value;
			}
		}
		public long panel_id
		{
			get
			{
				return this._panel_id;
			}
			set
			{
				this._panel_id = value;
			}
		}
		public string previous_panel_name
		{
			get
			{
				return this._previous_panel_name;
			}
			set
			{
				this._previous_panel_name = value;
			}
		}
		public long previous_panel_id
		{
			get
			{
				return this._previous_panel_id;
			}
			set
			{
				this._previous_panel_id = value;
			}
		}
		public string tab_name
		{
			get
			{
				return this._tab_name;
			}
			set
			{
				this._tab_name = value;
			}
		}
		/// <summary>
		/// The Avro writer calls this with positions 0 through 21 in schema order, and value-type
		/// fields come back boxed. Any other position, such as 22 or -1, throws
		/// AvroRuntimeException with the index in its message.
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
			case 17: return this.panel_name;
			case 18: return this.panel_id;
			case 19: return this.previous_panel_name;
			case 20: return this.previous_panel_id;
			case 21: return this.tab_name;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Used when a record is read. Each case unboxes or casts to the exact property type, so a
		/// boxed value of another numeric type throws InvalidCastException instead of being
		/// widened; for example, an int passed for panel_id at 18 fails. Null is accepted at string
		/// positions but throws NullReferenceException at value-type positions.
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
			case 17: this.panel_name = (System.String)fieldValue; break;
			case 18: this.panel_id = (System.Int64)fieldValue; break;
			case 19: this.previous_panel_name = (System.String)fieldValue; break;
			case 20: this.previous_panel_id = (System.Int64)fieldValue; break;
			case 21: this.tab_name = (System.String)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// Builds a log string: the shared-field text comes first, then one "name=[value]" entry
		/// per panel field, each ended by "\n". A null name prints as empty brackets.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			sb.AppendFormat("panel_name=[{0}]\n", panel_name);
			sb.AppendFormat("panel_id=[{0}]\n", panel_id);
			sb.AppendFormat("previous_panel_name=[{0}]\n", previous_panel_name);
			sb.AppendFormat("previous_panel_id=[{0}]\n", previous_panel_id);
			sb.AppendFormat("tab_name=[{0}]\n", tab_name);
			return sb.ToString();
		}
	}
}
