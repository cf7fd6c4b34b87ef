/*
 * Holds the analytic record for an item use, which Apache Avro serializes through positional Get
 * and Put over a schema parsed once for the class. Positions 0 to 16 repeat the common event
 * block. Positions 17 to 21 carry an item instance number, a definition name, a count, a
 * string-to-long map and a source string. The constructor gives the item fields defaults and an
 * empty map, and leaves the common fields for the caller to fill. Get, Put and the schema's field
 * list must keep the same order, and ToString renders the record for logging, using the Stringify
 * extension for the map.
 */
namespace GameClient
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Avro;
	using Avro.IO;
	using Avro.Specific;
	using GameShared;
	
	public class UseItem : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Position map for Get and Put: item_iid is 17, item_defname 18, count_of_item 19,
		/// currency_items_gained 20 and item_source 21. Avro map keys are always strings, which
		/// matches the Dictionary&lt;string, long&gt; property. Only leige_id and allegiance_id
		/// accept null.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""UseItem"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""item_iid"",""type"":""long""},{""name"":""item_defname"",""type"":""string""},{""name"":""count_of_item"",""type"":""long""},{""name"":""currency_items_gained"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""item_source"",""type"":""string""}]}");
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
		private long _item_iid;
		private string _item_defname;
		private long _count_of_item;
		/// <summary>
		/// The constructor sets this to an empty dictionary, so a new record can take entries
		/// directly and ToString can call Stringify on it. The setter or Put can later replace it
		/// with another dictionary.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, long> _currency_items_gained;
		private string _item_source;
		public virtual Schema Schema
		{
			get { return UseItem._SCHEMA; }
		}
		/// <summary>
		/// Every parameter is optional, so new UseItem() yields item_iid 0, count 0, empty
		/// item_defname and item_source, and an empty map. For example, new UseItem(5, "x", 3)
		/// leaves item_source as "". The common fields such as user_id stay null or zero and must
		/// be filled before writing.
		/// </summary>
		public UseItem(long item_iid = 0, string item_defname = "", long count_of_item = 0, string item_source = "")
		{
			this.item_iid = item_iid;
			this.item_defname = item_defname;
			this.count_of_item = count_of_item;
			this.item_source = item_source;
			// Allocates a fresh map for each instance, so two records built here never share one
			// dictionary.
			this.currency_items_gained = new Dictionary<string, long>();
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
		public long item_iid
		{
			get
			{
				return this._item_iid;
			}
			set
			{
				this._item_iid = value;
			}
		}
		public string item_defname
		{
			get
			{
				return this._item_defname;
			}
			set
			{
				this._item_defname = value;
			}
		}
		public long count_of_item
		{
			get
			{
				return this._count_of_item;
			}
			set
			{
				this._count_of_item = value;
			}
		}
		/// <summary>
		/// Returns the live dictionary, not a copy, so changes made through the getter appear in
		/// the next Get(20) and in serialized output.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, long> currency_items_gained
		{
			get
			{
				return this._currency_items_gained;
			}
			set
			{
				this._currency_items_gained = value;
			}
		}
		public string item_source
		{
			get
			{
				return this._item_source;
			}
			set
			{
				this._item_source = value;
			}
		}
		/// <summary>
		/// Positions 0 through 21 follow schema order. Position 20 hands back the dictionary
		/// itself, and any other index throws AvroRuntimeException with the index in its message.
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
			case 17: return this.item_iid;
			case 18: return this.item_defname;
			case 19: return this.count_of_item;
			case 20: return this.currency_items_gained;
			case 21: return this.item_source;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Casts must match the stored type exactly. Position 20 needs a Dictionary&lt;string,
		/// long&gt;, so another IDictionary implementation throws InvalidCastException, and so does
		/// a boxed int at the long positions 17 or 19. Null leaves string and map fields null but
		/// throws NullReferenceException at value-type positions.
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
			case 17: this.item_iid = (System.Int64)fieldValue; break;
			case 18: this.item_defname = (System.String)fieldValue; break;
			case 19: this.count_of_item = (System.Int64)fieldValue; break;
			case 20: this.currency_items_gained = (System.Collections.Generic.Dictionary<System.String, System.Int64>)fieldValue; break;
			case 21: this.item_source = (System.String)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// Starts with the shared-field text, then adds each item field. Each format string already
		/// ends in "\n" and AppendLine adds another line terminator, so the entries are separated
		/// by a blank line, unlike UIPanelOpen's output.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			sb.AppendLine(string.Format("item_iid=[{0}]\n", item_iid));
			sb.AppendLine(string.Format("item_defname=[{0}]\n", item_defname));
			sb.AppendLine(string.Format("count_of_item=[{0}]\n", count_of_item));
			// The Stringify extension renders the map inside brackets. The constructor's empty map
			// gives this call a non-null receiver unless the setter or Put replaced it with null.
			sb.AppendLine(string.Format("currency_items_gained=[{0}]\n", currency_items_gained.Stringify()));
			sb.AppendLine(string.Format("item_source=[{0}]\n", item_source));
			return sb.ToString();
		}
	}
}
