/*
 * Holds one troop or trap training-start analytics event as an Avro specific record with 44
 * fields. It also implements IAnalyticCost, so its cost and paid fields can be handed to the
 * shared cost helpers. Avro reads fields through Get and writes them through Put, using the
 * indices 0 to 43 in schema order. Both methods go through the typed properties, which only pass
 * values to the backing fields. Three fields hold Dictionary<string, int> maps by reference.
 * ToString assembles text from two shared AnalyticEventUtils helpers plus the training-specific
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Avro;
using Avro.Specific;
using GameShared;

namespace GameClient
{
	public class TroopTrapTrainingStart : ISpecificRecord, IAnalyticEvent, IAnalyticCost, ICommonEventData
	{
		/// <summary>
		/// The field order in this JSON defines the indices used by Get and Put, so any schema
		/// change needs matching edits in both switches and in the backing fields. trained_type is
		/// an enum with the symbols troops and traps. held_trooptraps, cost_item and paid_item are
		/// Avro maps with string keys and int values. leige_id and allegiance_id are the only
		/// nullable fields. client_timestamp, trained_start_time and trained_finish_time are all
		/// labeled timestamp-millis.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"TroopTrapTrainingStart\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"training_set_iid\",\"type\":\"long\"},{\"name\":\"building_iid\",\"type\":\"long\"},{\"name\":\"building_def\",\"type\":\"string\"},{\"name\":\"building_level\",\"type\":\"int\"},{\"name\":\"trained_defname\",\"type\":\"string\"},{\"name\":\"trained_type\",\"type\":{\"type\":\"enum\",\"name\":\"TrainedType\",\"namespace\":\"GameClient\",\"symbols\":[\"troops\",\"traps\"]}},{\"name\":\"trained_level\",\"type\":\"int\"},{\"name\":\"trained_total\",\"type\":\"int\"},{\"name\":\"total_training_capacity\",\"type\":\"int\"},{\"name\":\"trained_start_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"trained_finish_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"seconds_rushed\",\"type\":\"int\"},{\"name\":\"held_trooptraps\",\"type\":{\"type\":\"map\",\"values\":\"int\"}},{\"name\":\"buff_training_time\",\"type\":\"float\"},{\"name\":\"cost_curr_food\",\"type\":\"int\"},{\"name\":\"cost_curr_wood\",\"type\":\"int\"},{\"name\":\"cost_curr_stone\",\"type\":\"int\"},{\"name\":\"cost_curr_iron\",\"type\":\"int\"},{\"name\":\"cost_curr_gold\",\"type\":\"int\"},{\"name\":\"cost_item\",\"type\":{\"type\":\"map\",\"values\":\"int\"}},{\"name\":\"paid_curr_food\",\"type\":\"int\"},{\"name\":\"paid_curr_wood\",\"type\":\"int\"},{\"name\":\"paid_curr_stone\",\"type\":\"int\"},{\"name\":\"paid_curr_iron\",\"type\":\"int\"},{\"name\":\"paid_curr_freegold\",\"type\":\"int\"},{\"name\":\"paid_curr_paidgold\",\"type\":\"int\"},{\"name\":\"paid_item\",\"type\":{\"type\":\"map\",\"values\":\"int\"}}]}");
		/// <summary>
		/// Positions 0 to 16 repeat the common event layout of TroopTrapDismiss exactly. Positions
		/// 17 to 30 describe the training job, 31 to 36 the listed cost, and 37 to 43 what was
		/// actually paid.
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
		/// <summary>
		/// Avro longs, so Put only accepts boxed long values here. A boxed int throws
		/// InvalidCastException.
		/// </summary>
		private long _training_set_iid;
		private long _building_iid;
		private string _building_def;
		private int _building_level;
		private string _trained_defname;
		/// <summary>
		/// Filled from the schema enum, either troops or traps.
		/// </summary>
		private GameClient.TrainedType _trained_type;
		private int _trained_level;
		private int _trained_total;
		private int _total_training_capacity;
		/// <summary>
		/// Both this and trained_finish_time are labeled timestamp-millis, so their difference is
		/// in milliseconds. For example, a start of 1000 and a finish of 61000 give 60000, which is
		/// 60 seconds.
		/// </summary>
		private long _trained_start_time;
		private long _trained_finish_time;
		private int _seconds_rushed;
		/// <summary>
		/// A map of string keys to int counts. The setter and Put store the caller's dictionary
		/// without copying it, so changing that dictionary later also changes what this record
		/// serializes and prints.
		/// </summary>
		private Dictionary<string, int> _held_trooptraps;
		/// <summary>
		/// Avro float maps to System.Single, so Put needs a boxed float. A boxed double such as 0.5
		/// throws InvalidCastException; 0.5f works.
		/// </summary>
		private float _buff_training_time;
		/// <summary>
		/// The cost block gives a single gold amount, while the paid block splits gold into
		/// freegold and paidgold. The two blocks therefore do not line up field for field, and the
		/// paid block has one more field.
		/// </summary>
		private int _cost_curr_food;
		private int _cost_curr_wood;
		private int _cost_curr_stone;
		private int _cost_curr_iron;
		private int _cost_curr_gold;
		/// <summary>
		/// Listed item costs as a string-keyed int map, held by reference like the other maps.
		/// </summary>
		private Dictionary<string, int> _cost_item;
		/// <summary>
		/// What was actually spent, in the same currencies as the cost block, with gold split in
		/// two.
		/// </summary>
		private int _paid_curr_food;
		private int _paid_curr_wood;
		private int _paid_curr_stone;
		private int _paid_curr_iron;
		private int _paid_curr_freegold;
		private int _paid_curr_paidgold;
		/// <summary>
		/// Items actually spent, as a string-keyed int map held by reference.
		/// </summary>
		private Dictionary<string, int> _paid_item;
		/// <summary>
		/// Returns the one static schema shared by all instances of this record.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return TroopTrapTrainingStart._SCHEMA;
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
		public long training_set_iid
		{
			get
			{
				return this._training_set_iid;
			}
			set
			{
				this._training_set_iid = value;
			}
		}
		public long building_iid
		{
			get
			{
				return this._building_iid;
			}
			set
			{
				this._building_iid = value;
			}
		}
		public string building_def
		{
			get
			{
				return this._building_def;
			}
			set
			{
				this._building_def = value;
			}
		}
		public int building_level
		{
			get
			{
				return this._building_level;
			}
			set
			{
				this._building_level = value;
			}
		}
		public string trained_defname
		{
			get
			{
				return this._trained_defname;
			}
			set
			{
				this._trained_defname = value;
			}
		}
		public GameClient.TrainedType trained_type
		{
			get
			{
				return this._trained_type;
			}
			set
			{
				this._trained_type = value;
			}
		}
		public int trained_level
		{
			get
			{
				return this._trained_level;
			}
			set
			{
				this._trained_level = value;
			}
		}
		public int trained_total
		{
			get
			{
				return this._trained_total;
			}
			set
			{
				this._trained_total = value;
			}
		}
		public int total_training_capacity
		{
			get
			{
				return this._total_training_capacity;
			}
			set
			{
				this._total_training_capacity = value;
			}
		}
		public long trained_start_time
		{
			get
			{
				return this._trained_start_time;
			}
			set
			{
				this._trained_start_time = value;
			}
		}
		public long trained_finish_time
		{
			get
			{
				return this._trained_finish_time;
			}
			set
			{
				this._trained_finish_time = value;
			}
		}
		public int seconds_rushed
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
		/// <summary>
		/// The getter returns the same dictionary that is stored, so a caller editing the result
		/// edits the record itself.
		/// </summary>
		public Dictionary<string, int> held_trooptraps
		{
			get
			{
				return this._held_trooptraps;
			}
			set
			{
				this._held_trooptraps = value;
			}
		}
		public float buff_training_time
		{
			get
			{
				return this._buff_training_time;
			}
			set
			{
				this._buff_training_time = value;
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
		public Dictionary<string, int> cost_item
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
		public Dictionary<string, int> paid_item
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
		/// Returns the field at a schema position. Value types are boxed, and the maps come back as
		/// the stored dictionary objects themselves. For example, Get(29) returns the
		/// held_trooptraps dictionary and Get(30) a boxed float. Get(44) throws
		/// AvroRuntimeException with the message "Bad index 44 in Get()".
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
			case 17: return this.training_set_iid;
			case 18: return this.building_iid;
			case 19: return this.building_def;
			case 20: return this.building_level;
			case 21: return this.trained_defname;
			case 22: return this.trained_type;
			case 23: return this.trained_level;
			case 24: return this.trained_total;
			case 25: return this.total_training_capacity;
			case 26: return this.trained_start_time;
			case 27: return this.trained_finish_time;
			case 28: return this.seconds_rushed;
			case 29: return this.held_trooptraps;
			case 30: return this.buff_training_time;
			case 31: return this.cost_curr_food;
			case 32: return this.cost_curr_wood;
			case 33: return this.cost_curr_stone;
			case 34: return this.cost_curr_iron;
			case 35: return this.cost_curr_gold;
			case 36: return this.cost_item;
			case 37: return this.paid_curr_food;
			case 38: return this.paid_curr_wood;
			case 39: return this.paid_curr_stone;
			case 40: return this.paid_curr_iron;
			case 41: return this.paid_curr_freegold;
			case 42: return this.paid_curr_paidgold;
			case 43: return this.paid_item;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Stores a value by schema position using exact casts. A mismatched boxed type throws
		/// InvalidCastException, and null for any numeric, bool or enum field throws
		/// NullReferenceException. The map positions 29, 36 and 43 accept only
		/// Dictionary&lt;string, int&gt;, so a Dictionary&lt;string, long&gt; or another
		/// IDictionary type throws InvalidCastException.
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
			case 17: this.training_set_iid = (System.Int64)fieldValue; break;
			case 18: this.building_iid = (System.Int64)fieldValue; break;
			case 19: this.building_def = (System.String)fieldValue; break;
			case 20: this.building_level = (System.Int32)fieldValue; break;
			case 21: this.trained_defname = (System.String)fieldValue; break;
			case 22: this.trained_type = (GameClient.TrainedType)fieldValue; break;
			case 23: this.trained_level = (System.Int32)fieldValue; break;
			case 24: this.trained_total = (System.Int32)fieldValue; break;
			case 25: this.total_training_capacity = (System.Int32)fieldValue; break;
			case 26: this.trained_start_time = (System.Int64)fieldValue; break;
			case 27: this.trained_finish_time = (System.Int64)fieldValue; break;
			case 28: this.seconds_rushed = (System.Int32)fieldValue; break;
			// The given dictionary is stored as is, so the caller and the record share one
			// instance.
			case 29: this.held_trooptraps = (Dictionary<System.String, System.Int32>)fieldValue; break;
			case 30: this.buff_training_time = (System.Single)fieldValue; break;
			case 31: this.cost_curr_food = (System.Int32)fieldValue; break;
			case 32: this.cost_curr_wood = (System.Int32)fieldValue; break;
			case 33: this.cost_curr_stone = (System.Int32)fieldValue; break;
			case 34: this.cost_curr_iron = (System.Int32)fieldValue; break;
			case 35: this.cost_curr_gold = (System.Int32)fieldValue; break;
			case 36: this.cost_item = (Dictionary<System.String, System.Int32>)fieldValue; break;
			case 37: this.paid_curr_food = (System.Int32)fieldValue; break;
			case 38: this.paid_curr_wood = (System.Int32)fieldValue; break;
			case 39: this.paid_curr_stone = (System.Int32)fieldValue; break;
			case 40: this.paid_curr_iron = (System.Int32)fieldValue; break;
			case 41: this.paid_curr_freegold = (System.Int32)fieldValue; break;
			case 42: this.paid_curr_paidgold = (System.Int32)fieldValue; break;
			case 43: this.paid_item = (Dictionary<System.String, System.Int32>)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Builds readable text in a fixed order: common event fields, then training fields as
		/// name=[value] lines, then the held map, then buff_training_time, and finally the cost
		/// text from the shared helper.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder  = new StringBuilder();
			builder.Append(AnalyticEventUtils.CommonDataToString(this));
			builder.AppendFormat("training_set_iid=[{0}]\n", this.training_set_iid);
			builder.AppendFormat("building_iid=[{0}]\n", this.building_iid);
			builder.AppendFormat("building_def=[{0}]\n", this.building_def);
			builder.AppendFormat("building_level=[{0}]\n", this.building_level);
			builder.AppendFormat("trained_defname=[{0}]\n", this.trained_defname);
			builder.AppendFormat("trained_type=[{0}]\n", this.trained_type);
			builder.AppendFormat("trained_level=[{0}]\n", this.trained_level);
			builder.AppendFormat("trained_total=[{0}]\n", this.trained_total);
			builder.AppendFormat("total_training_capacity=[{0}]\n", this.total_training_capacity);
			builder.AppendFormat("trained_start_time=[{0}]\n", this.trained_start_time);
			builder.AppendFormat("trained_finish_time=[{0}]\n", this.trained_finish_time);
			builder.AppendFormat("seconds_rushed=[{0}]\n", this.seconds_rushed);
			// Unlike the other fields, the map has its name on its own line, followed by whatever
			// Stringify produces, with no brackets around it.
			builder.AppendFormat("held_trooptraps\n{0}\n", this.held_trooptraps.Stringify<string, int>());
			builder.AppendFormat("buff_training_time=[{0}]\n", this.buff_training_time);
			// The cost and paid fields, including cost_item and paid_item, are not formatted in
			// this method. Their text comes entirely from CommonCostDataToString.
			builder.Append(AnalyticEventUtils.CommonCostDataToString(this));
			return builder.ToString();
		}
	}
}
