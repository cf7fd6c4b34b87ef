/*
 * Holds the analytic record for using a boost item, which Apache Avro serializes through
 * positional Get and Put. It has twenty-three positions: 0 to 16 are the common block shared with
 * the other event records here. Positions 17 to 22 hold the item definition name, a count, a
 * string-to-long map, an end timestamp and two gold amounts. The parameterless constructor only
 * creates the empty map, so every other field starts as null or zero. The schema string, the Get
 * switch and the Put switch must list fields in the same order, and ToString renders everything
 * for logs.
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
	
	public class UseItemBoostEvent : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once and shared by all instances. This schema has one field more than UIPanelOpen
		/// and UseItem, so positions run to 22. boosts_granted is a map with string keys and long
		/// values. boostendts, like client_timestamp, is a long annotated as timestamp-millis. Only
		/// leige_id and allegiance_id allow null.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""UseItemBoostEvent"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""item_defname"",""type"":""string""},{""name"":""count_of_item"",""type"":""long""},{""name"":""boosts_granted"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""boostendts"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""buy_and_use_freegold"",""type"":""long""},{""name"":""buy_and_use_paidgold"",""type"":""long""}]}");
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
		private string _item_defname;
		private long _count_of_item;
		/// <summary>
		/// Non-null after construction because the constructor creates it. The setter or Put may
		/// later replace it, including with null.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, long> _boosts_granted;
		private long _boostendts;
		private long _buy_and_use_freegold;
		private long _buy_and_use_paidgold;
		public virtual Schema Schema
		{
			get { return UseItemBoostEvent._SCHEMA; }
		}
		/// <summary>
		/// Creates only the map. item_defname and the common strings stay null, and their schema
		/// types are plain string, so they must be set before the record is written.
		/// </summary>
		public UseItemBoostEvent()
		{
			this.boosts_granted = new Dictionary<string, long>();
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
		public System.Collections.Generic.Dictionary<string, long> boosts_granted
		{
			get
			{
				return this._boosts_granted;
			}
			set
			{
				this._boosts_granted = value;
			}
		}
		/// <summary>
		/// A plain long: the schema marks it timestamp-millis, but no conversion happens here.
		/// </summary>
		public long boostendts
		{
			get
			{
				return this._boostendts;
			}
			set
			{
				this._boostendts = value;
			}
		}
		/// <summary>
		/// The two gold amounts are separate longs at positions 21 and 22, and the record applies
		/// no sum or check between them.
		/// </summary>
		public long buy_and_use_freegold
		{
			get
			{
				return this._buy_and_use_freegold;
			}
			set
			{
				this._buy_and_use_freegold = value;
			}
		}
		public long buy_and_use_paidgold
		{
			get
			{
				return this._buy_and_use_paidgold;
			}
			set
			{
				this._buy_and_use_paidgold = value;
			}
		}
		/// <summary>
		/// Valid positions are 0 through 22. Position 19 returns the map instance itself, and value
		/// types come back boxed. Any other index, for instance 23, throws AvroRuntimeException.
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
			case 17: return this.item_defname;
			case 18: return this.count_of_item;
			case 19: return this.boosts_granted;
			case 20: return this.boostendts;
			case 21: return this.buy_and_use_freegold;
			case 22: return this.buy_and_use_paidgold;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Each cast must match the runtime type exactly. A boxed int at 18, 20, 21 or 22 throws
		/// InvalidCastException because unboxing does not widen, and position 19 needs a
		/// Dictionary&lt;string, long&gt;. Null is allowed at string and map positions but throws
		/// NullReferenceException at value-type ones.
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
			case 17: this.item_defname = (System.String)fieldValue; break;
			case 18: this.count_of_item = (System.Int64)fieldValue; break;
			case 19: this.boosts_granted = (System.Collections.Generic.Dictionary<System.String, System.Int64>)fieldValue; break;
			case 20: this.boostendts = (System.Int64)fieldValue; break;
			case 21: this.buy_and_use_freegold = (System.Int64)fieldValue; break;
			case 22: this.buy_and_use_paidgold = (System.Int64)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// item_defname and boostendts are written without brackets, and the other fields use the
		/// "[value]" form. boostendts prints as the raw millisecond number, not as a date.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			sb.AppendFormat("item_defname={0}\n", item_defname);
			sb.AppendFormat("count_of_item=[{0}]\n", count_of_item);
			// Unlike the AppendFormat lines around it, this uses AppendLine on a string that
			// already ends in "\n", so an empty line follows the map entry.
			sb.AppendLine(string.Format("boosts_granted=[{0}]\n", boosts_granted.Stringify()));
			sb.AppendFormat("boostendts={0}\n", boostendts);
			sb.AppendFormat("buy_and_use_freegold=[{0}]\n", buy_and_use_freegold);
			sb.AppendFormat("buy_and_use_paidgold=[{0}]\n", buy_and_use_paidgold);
			return sb.ToString();
		}
	}
}
