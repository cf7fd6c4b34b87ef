/*
 * Defines an Avro record for the start of a troop-healing action, holding the same 17 common
 * fields as other events plus healing, buff, cost and payment fields. The Avro specific reader and
 * writer use the static schema for the layout and exchange values by position through Get and Put.
 * The switch cases in Get and Put must stay in the schema's field order. Map-typed fields are
 * Dictionary<string,int> instances, and nullable fields correspond to null unions in the schema.
 * The parameterless constructor initialises nothing, so the caller fills every field. ToString
 * combines two shared helpers, one for common data and one for cost data, with the
 * healing-specific entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Avro;
using Avro.Specific;
using GameShared;

namespace GameClient
{
	/// <summary>
	/// Besides ISpecificRecord, this class implements IAnalyticCost, and ToString passes this
	/// instance to AnalyticEventUtils.CommonCostDataToString.
	/// </summary>
	public class TroopHealingStart : ISpecificRecord, IAnalyticEvent, IAnalyticCost, ICommonEventData
	{
		/// <summary>
		/// The schema declares 43 fields, occupying positions 0–42. Positions 0–16 are the common
		/// fields, 17–29 are healing and buff data, 30–35 are cost fields and 36–42 are paid
		/// fields. The five map fields have string keys and int values. healing_set_guid,
		/// seconds_rushed, buff_healing_time and buff_healing_cost are unions with null, as are
		/// leige_id and allegiance_id. buff_max_hospital_capacity is a plain float. The currency
		/// amounts here are int, whereas the rush event uses long. Any change to this JSON must be
		/// matched in both switches.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""TroopHealingStart"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""healing_set_guid"",""type"":[""null"",""string""]},{""name"":""healing_troops"",""type"":{""type"":""map"",""values"":""int""}},{""name"":""healing_level"",""type"":{""type"":""map"",""values"":""int""}},{""name"":""healing_count"",""type"":""int""},{""name"":""total_wounded"",""type"":""int""},{""name"":""remaining_wounded"",""type"":{""type"":""map"",""values"":""int""}},{""name"":""hospital_capacity"",""type"":""int""},{""name"":""healing_start_time"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""healing_finish_time"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""seconds_rushed"",""type"":[""null"",""int""]},{""name"":""buff_healing_time"",""type"":[""null"",""float""]},{""name"":""buff_healing_cost"",""type"":[""null"",""float""]},{""name"":""buff_max_hospital_capacity"",""type"":""float""},{""name"":""cost_curr_food"",""type"":""int""},{""name"":""cost_curr_wood"",""type"":""int""},{""name"":""cost_curr_stone"",""type"":""int""},{""name"":""cost_curr_iron"",""type"":""int""},{""name"":""cost_curr_gold"",""type"":""int""},{""name"":""cost_item"",""type"":{""type"":""map"",""values"":""int""}},{""name"":""paid_curr_food"",""type"":""int""},{""name"":""paid_curr_wood"",""type"":""int""},{""name"":""paid_curr_stone"",""type"":""int""},{""name"":""paid_curr_iron"",""type"":""int""},{""name"":""paid_curr_freegold"",""type"":""int""},{""name"":""paid_curr_paidgold"",""type"":""int""},{""name"":""paid_item"",""type"":{""type"":""map"",""values"":""int""}}]}");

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
		private string _healing_set_guid;
		/// <summary>
		/// The dictionary fields begin as null because nothing here creates them. The caller must
		/// supply each map.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, int> _healing_troops;
		private System.Collections.Generic.Dictionary<string, int> _healing_level;
		private int _healing_count;
		private int _total_wounded;
		private System.Collections.Generic.Dictionary<string, int> _remaining_wounded;
		private int _hospital_capacity;
		private long _healing_start_time;
		private long _healing_finish_time;
		/// <summary>
		/// These nullable types match the null unions in the schema: no value means null, and
		/// otherwise the field holds the number.
		/// </summary>
		private int? _seconds_rushed;
		private float? _buff_healing_time;
		private float? _buff_healing_cost;
		/// <summary>
		/// Unlike the two healing buffs above it, this buff is a non-nullable float, matching its
		/// plain float type in the schema.
		/// </summary>
		private float _buff_max_hospital_capacity;
		private int _cost_curr_food;
		private int _cost_curr_wood;
		private int _cost_curr_stone;
		private int _cost_curr_iron;
		private int _cost_curr_gold;
		private System.Collections.Generic.Dictionary<string, int> _cost_item;
		private int _paid_curr_food;
		private int _paid_curr_wood;
		private int _paid_curr_stone;
		private int _paid_curr_iron;
		private int _paid_curr_freegold;
		private int _paid_curr_paidgold;
		private System.Collections.Generic.Dictionary<string, int> _paid_item;

		/// <summary>
		/// Does nothing, so all strings and maps start as null, all numbers at 0, and all nullable
		/// fields without a value.
		/// </summary>
		public TroopHealingStart()
		{
		}

		public virtual Schema Schema
		{
			get
			{
				return TroopHealingStart._SCHEMA;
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

		public string healing_set_guid
		{
			get
			{
				return this._healing_set_guid;
			}
			set
			{
				this._healing_set_guid = value;
			}
		}

		/// <summary>
		/// The setter stores the caller's dictionary reference, not a copy. Later changes to that
		/// dictionary show up in this record. The same applies to healing_level, remaining_wounded,
		/// cost_item and paid_item.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, int> healing_troops
		{
			get
			{
				return this._healing_troops;
			}
			set
			{
				this._healing_troops = value;
			}
		}

		public System.Collections.Generic.Dictionary<string, int> healing_level
		{
			get
			{
				return this._healing_level;
			}
			set
			{
				this._healing_level = value;
			}
		}

		public int healing_count
		{
			get
			{
				return this._healing_count;
			}
			set
			{
				this._healing_count = value;
			}
		}

		public int total_wounded
		{
			get
			{
				return this._total_wounded;
			}
			set
			{
				this._total_wounded = value;
			}
		}

		public System.Collections.Generic.Dictionary<string, int> remaining_wounded
		{
			get
			{
				return this._remaining_wounded;
			}
			set
			{
				this._remaining_wounded = value;
			}
		}

		public int hospital_capacity
		{
			get
			{
				return this._hospital_capacity;
			}
			set
			{
				this._hospital_capacity = value;
			}
		}

		public long healing_start_time
		{
			get
			{
				return this._healing_start_time;
			}
			set
			{
				this._healing_start_time = value;
			}
		}

		public long healing_finish_time
		{
			get
			{
				return this._healing_finish_time;
			}
			set
			{
				this._healing_finish_time = value;
			}
		}

		/// <summary>
		/// Null means the value is absent. Get hands the value to Avro boxed as either null or an
		/// int.
		/// </summary>
		public int? seconds_rushed
		{
			get
			{
				return this._seconds_rushed;
			}
			set
			{
				this._seconds_rushed = value;
			}
		}

		public float? buff_healing_time
		{
			get
			{
				return this._buff_healing_time;
			}
			set
			{
				this._buff_healing_time = value;
			}
		}

		public float? buff_healing_cost
		{
			get
			{
				return this._buff_healing_cost;
			}
			set
			{
				this._buff_healing_cost = value;
			}
		}

		public float buff_max_hospital_capacity
		{
			get
			{
				return this._buff_max_hospital_capacity;
			}
			set
			{
				this._buff_max_hospital_capacity = value;
			}
		}

		public int cost_curr_food
		{
			get
			{
				return this._cost_curr_food;
			}
			set
			{
				this._cost_curr_food = value;
			}
		}

		public int cost_curr_wood
		{
			get
			{
				return this._cost_curr_wood;
			}
			set
			{
				this._cost_curr_wood = value;
			}
		}

		public int cost_curr_stone
		{
			get
			{
				return this._cost_curr_stone;
			}
			set
			{
				this._cost_curr_stone = value;
			}
		}

		public int cost_curr_iron
		{
			get
			{
				return this._cost_curr_iron;
			}
			set
			{
				this._cost_curr_iron = value;
			}
		}

		public int cost_curr_gold
		{
			get
			{
				return this._cost_curr_gold;
			}
			set
			{
				this._cost_curr_gold = value;
			}
		}

		public System.Collections.Generic.Dictionary<string, int> cost_item
		{
			get
			{
				return this._cost_item;
			}
			set
			{
				this._cost_item = value;
			}
		}

		public int paid_curr_food
		{
			get
			{
				return this._paid_curr_food;
			}
			set
			{
				this._paid_curr_food = value;
			}
		}

		public int paid_curr_wood
		{
			get
			{
				return this._paid_curr_wood;
			}
			set
			{
				this._paid_curr_wood = value;
			}
		}

		public int paid_curr_stone
		{
			get
			{
				return this._paid_curr_stone;
			}
			set
			{
				this._paid_curr_stone = value;
			}
		}

		public int paid_curr_iron
		{
			get
			{
				return this._paid_curr_iron;
			}
			set
			{
				this._paid_curr_iron = value;
			}
		}

		public int paid_curr_freegold
		{
			get
			{
				return this._paid_curr_freegold;
			}
			set
			{
				this._paid_curr_freegold = value;
			}
		}

		public int paid_curr_paidgold
		{
			get
			{
				return this._paid_curr_paidgold;
			}
			set
			{
				this._paid_curr_paidgold = value;
			}
		}

		public System.Collections.Generic.Dictionary<string, int> paid_item
		{
			get
			{
				return this._paid_item;
			}
			set
			{
				this._paid_item = value;
			}
		}

		/// <summary>
		/// Returns each field by schema position. Value types come back boxed, a nullable with no
		/// value boxes to null, and map positions return the stored dictionary instance itself. Any
		/// position outside 0–42 throws AvroRuntimeException.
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
				case 17: return this.healing_set_guid;
				case 18: return this.healing_troops;
				case 19: return this.healing_level;
				case 20: return this.healing_count;
				case 21: return this.total_wounded;
				case 22: return this.remaining_wounded;
				case 23: return this.hospital_capacity;
				case 24: return this.healing_start_time;
				case 25: return this.healing_finish_time;
				case 26: return this.seconds_rushed;
				case 27: return this.buff_healing_time;
				case 28: return this.buff_healing_cost;
				case 29: return this.buff_max_hospital_capacity;
				case 30: return this.cost_curr_food;
				case 31: return this.cost_curr_wood;
				case 32: return this.cost_curr_stone;
				case 33: return this.cost_curr_iron;
				case 34: return this.cost_curr_gold;
				case 35: return this.cost_item;
				case 36: return this.paid_curr_food;
				case 37: return this.paid_curr_wood;
				case 38: return this.paid_curr_stone;
				case 39: return this.paid_curr_iron;
				case 40: return this.paid_curr_freegold;
				case 41: return this.paid_curr_paidgold;
				case 42: return this.paid_item;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}

		/// <summary>
		/// Every cast is an exact unbox or reference cast. Position 26 accepts null or a boxed int,
		/// but a boxed long there throws InvalidCastException. Map positions 18, 19, 22, 35 and 42
		/// require an actual Dictionary&lt;string,int&gt;, and another dictionary type throws. Null
		/// at a non-nullable value position, such as 29, throws NullReferenceException. An unknown
		/// position, such as 43, throws AvroRuntimeException.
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
				case 17: this.healing_set_guid = (System.String)fieldValue; break;
				case 18: this.healing_troops = (System.Collections.Generic.Dictionary<string, int>)fieldValue; break;
				case 19: this.healing_level = (System.Collections.Generic.Dictionary<string, int>)fieldValue; break;
				case 20: this.healing_count = (System.Int32)fieldValue; break;
				case 21: this.total_wounded = (System.Int32)fieldValue; break;
				case 22: this.remaining_wounded = (System.Collections.Generic.Dictionary<string, int>)fieldValue; break;
				case 23: this.hospital_capacity = (System.Int32)fieldValue; break;
				case 24: this.healing_start_time = (System.Int64)fieldValue; break;
				case 25: this.healing_finish_time = (System.Int64)fieldValue; break;
				// Casting to Nullable<Int32> turns a null fieldValue into an empty value instead
				// of throwing. This is what lets the schema's null branch round-trip.
				case 26: this.seconds_rushed = (System.Nullable<System.Int32>)fieldValue; break;
				case 27: this.buff_healing_time = (System.Nullable<System.Single>)fieldValue; break;
				case 28: this.buff_healing_cost = (System.Nullable<System.Single>)fieldValue; break;
				case 29: this.buff_max_hospital_capacity = (System.Single)fieldValue; break;
				case 30: this.cost_curr_food = (System.Int32)fieldValue; break;
				case 31: this.cost_curr_wood = (System.Int32)fieldValue; break;
				case 32: this.cost_curr_stone = (System.Int32)fieldValue; break;
				case 33: this.cost_curr_iron = (System.Int32)fieldValue; break;
				case 34: this.cost_curr_gold = (System.Int32)fieldValue; break;
				case 35: this.cost_item = (System.Collections.Generic.Dictionary<string, int>)fieldValue; break;
				case 36: this.paid_curr_food = (System.Int32)fieldValue; break;
				case 37: this.paid_curr_wood = (System.Int32)fieldValue; break;
				case 38: this.paid_curr_stone = (System.Int32)fieldValue; break;
				case 39: this.paid_curr_iron = (System.Int32)fieldValue; break;
				case 40: this.paid_curr_freegold = (System.Int32)fieldValue; break;
				case 41: this.paid_curr_paidgold = (System.Int32)fieldValue; break;
				case 42: this.paid_item = (System.Collections.Generic.Dictionary<string, int>)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

		/// <summary>
		/// Writes the common fields through the shared helper, then a selection of healing fields,
		/// then paid_curr_paidgold, and finally the cost data from the second helper. Each
		/// AppendFormat ends with a single "\n". A null or empty field formats as nothing between
		/// the brackets; for example, an empty seconds_rushed prints "seconds_rushed=[]".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			sb.AppendFormat("healing_set_guid=[{0}]\n", healing_set_guid);
			// Each map is printed as a header line followed by the output of the Stringify
			// extension from the imported shared namespace. The same layout is used for
			// healing_level and remaining_wounded.
			sb.AppendFormat("healing_troops\n{0}\n", healing_troops.Stringify());
			sb.AppendFormat("healing_level\n{0}\n", healing_level.Stringify());
			sb.AppendFormat("healing_count=[{0}]\n", healing_count);
			sb.AppendFormat("total_wounded=[{0}]\n", total_wounded);
			sb.AppendFormat("remaining_wounded\n{0}\n", remaining_wounded.Stringify());
			sb.AppendFormat("hospital_capacity=[{0}]\n", hospital_capacity);
			sb.AppendFormat("healing_start_time=[{0}]\n", healing_start_time);
			sb.AppendFormat("healing_finish_time=[{0}]\n", healing_finish_time);
			sb.AppendFormat("seconds_rushed=[{0}]\n", seconds_rushed);
			sb.AppendFormat("buff_healing_time=[{0}]\n", buff_healing_time);
			sb.AppendFormat("buff_healing_cost=[{0}]\n", buff_healing_cost);
			sb.AppendFormat("buff_max_hospital_capacity=[{0}]\n", buff_max_hospital_capacity);
			// This paid amount is written directly here, right before the cost helper runs.
			sb.AppendFormat("paid_curr_paidgold=[{0}]\n", paid_curr_paidgold);

			// Passes this record to the cost formatter, which receives it as its cost data source,
			// and appends the result last.
			sb.Append(AnalyticEventUtils.CommonCostDataToString(this));

			return sb.ToString();
		}
	}
}
