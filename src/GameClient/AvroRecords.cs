/*
 * Holds two Avro record types for analytic events, one for the start of a gear craft and one for a
 * resource harvest from a building. Each parses its own schema once into a static field shared by
 * every instance and keeps one private field per schema field. The Avro specific reader and writer
 * reach those fields by position through Get and Put, so each switch must follow the field order
 * of that class's schema JSON. The first seventeen positions, user_id through EventName, have the
 * same names, types and order in both records. Each ToString writes the common block through
 * AnalyticEventUtils and then that event's own fields.
 */
namespace GameClient
{
	/// <summary>
	/// Crafting-start event record. Besides the common block it holds the craft and equipment
	/// identifiers, the steel and material costs, the crafting timing and boosts, and per-resource
	/// cost and paid amounts. Because it implements IAnalyticCost as well as ICommonEventData, it
	/// can be passed to the cost-formatting helper used at the end of ToString.
	/// </summary>
	public class CraftGearStart : global::Avro.Specific.ISpecificRecord, IAnalyticEvent, IAnalyticCost, ICommonEventData
	{
		/// <summary>
		/// Parsed once, when the type is first initialized, and shared by every instance through
		/// the Schema property. If this JSON did not parse, the exception would surface as a type
		/// initialization failure on first use of the class. The order of the fields array sets the
		/// positions used by Get and Put: position 0 is user_id and position 45 is paid_item,
		/// giving 46 fields in all.
		/// </summary>
		public static global::Avro.Schema _SCHEMA = global::Avro.Schema.Parse(@"{""type"":""record"",""name"":""CraftGearStart"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""crafting_iid"",""type"":""long""},{""name"":""recipe_defname"",""type"":[""null"",""string""]},{""name"":""equipment_slot"",""type"":[""null"",""string""]},{""name"":""equipment_lord_level"",""type"":[""null"",""long""]},{""name"":""forge_building_iid"",""type"":[""null"",""long""]},{""name"":""base_equipment_iid"",""type"":[""null"",""long""]},{""name"":""base_equipment_defname"",""type"":[""null"",""string""]},{""name"":""base_equipment_quality"",""type"":[""null"",""long""]},{""name"":""cost_curr_steel"",""type"":[""null"",""long""]},{""name"":""cost_curr_steel_paid"",""type"":[""null"",""long""]},{""name"":""cost_material_quality"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""cost_material_count"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""crafting_start_time"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""crafting_finish_time"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""seconds_rushed"",""type"":[""null"",""long""]},{""name"":""crafting_boosts"",""type"":{""type"":""map"",""values"":""float""}},{""name"":""cost_curr_food"",""type"":""int""},{""name"":""cost_curr_wood"",""type"":""int""},{""name"":""cost_curr_stone"",""type"":""int""},{""name"":""cost_curr_iron"",""type"":""int""},{""name"":""cost_curr_gold"",""type"":""int""},{""name"":""cost_item"",""type"":{""type"":""map"",""values"":""int""}},{""name"":""paid_curr_food"",""type"":""int""},{""name"":""paid_curr_wood"",""type"":""int""},{""name"":""paid_curr_stone"",""type"":""int""},{""name"":""paid_curr_iron"",""type"":""int""},{""name"":""paid_curr_freegold"",""type"":""int""},{""name"":""paid_curr_paidgold"",""type"":""int""},{""name"":""paid_item"",""type"":{""type"":""map"",""values"":""int""}}]}");
		/// <summary>
		/// Backing fields for positions 0 through 16, which match the common block that
		/// CurrencyHarvest also carries. None of the setters below validate or clamp a value, so
		/// ranges and non-null strings rest entirely on the caller.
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
		/// The schema declares leige_id and allegiance_id as null-or-string unions, and a null
		/// string reference stands for the null branch. Plain string fields such as user_id have no
		/// null branch in the schema.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private long _crafting_iid;
		private string _recipe_defname;
		private string _equipment_slot;
		/// <summary>
		/// Nullable&lt;long&gt; fields back the schema's null-or-long unions. HasValue false is the
		/// null branch, and boxing such a value for Get gives a null object.
		/// </summary>
		private System.Nullable<long> _equipment_lord_level;
		private System.Nullable<long> _forge_building_iid;
		private System.Nullable<long> _base_equipment_iid;
		private string _base_equipment_defname;
		private System.Nullable<long> _base_equipment_quality;
		private System.Nullable<long> _cost_curr_steel;
		private System.Nullable<long> _cost_curr_steel_paid;
		/// <summary>
		/// Map fields hold string-keyed dictionaries. The setter stores the reference it is given
		/// and the getter hands the same instance back, so changes made through either one show in
		/// the record.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, long> _cost_material_quality;
		private System.Collections.Generic.Dictionary<string, long> _cost_material_count;
		/// <summary>
		/// Start and finish times are plain longs. The schema marks them with timestamp-millis, and
		/// nothing in this class converts them or checks that finish is at or after start.
		/// </summary>
		private long _crafting_start_time;
		private long _crafting_finish_time;
		private System.Nullable<long> _seconds_rushed;
		/// <summary>
		/// Boost map with float values, which matches the float map type declared at position 32 of
		/// the schema.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, float> _crafting_boosts;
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
		/// Returns the shared static schema rather than a copy built per instance, so every
		/// CraftGearStart reports the same schema object.
		/// </summary>
		public virtual global::Avro.Schema Schema
		{
			get
			{
				return CraftGearStart._SCHEMA;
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
		public long crafting_iid
		{
			get
			{
				return this._crafting_iid;
			}
			set
			{
				this._crafting_iid = value;
			}
		}
		public string recipe_defname
		{
			get
			{
				return this._recipe_defname;
			}
			set
			{
				this._recipe_defname = value;
			}
		}
		public string equipment_slot
		{
			get
			{
				return this._equipment_slot;
			}
			set
			{
				this._equipment_slot = value;
			}
		}
		public System.Nullable<long> equipment_lord_level
		{
			get
			{
				return this._equipment_lord_level;
			}
			set
			{
				this._equipment_lord_level = value;
			}
		}
		public System.Nullable<long> forge_building_iid
		{
			get
			{
				return this._forge_building_iid;
			}
			set
			{
				this._forge_building_iid = value;
			}
		}
		public System.Nullable<long> base_equipment_iid
		{
			get
			{
				return this._base_equipment_iid;
			}
			set
			{
				this._base_equipment_iid = value;
			}
		}
		public string base_equipment_defname
		{
			get
			{
				return this._base_equipment_defname;
			}
			set
			{
				this._base_equipment_defname = value;
			}
		}
		public System.Nullable<long> base_equipment_quality
		{
			get
			{
				return this._base_equipment_quality;
			}
			set
			{
				this._base_equipment_quality = value;
			}
		}
		public System.Nullable<long> cost_curr_steel
		{
			get
			{
				return this._cost_curr_steel;
			}
			set
			{
				this._cost_curr_steel = value;
			}
		}
		public System.Nullable<long> cost_curr_steel_paid
		{
			get
			{
				return this._cost_curr_steel_paid;
			}
			set
			{
				this._cost_curr_steel_paid = value;
			}
		}
		public System.Collections.Generic.Dictionary<string, long> cost_material_quality
		{
			get
			{
				return this._cost_material_quality;
			}
			set
			{
				this._cost_material_quality = value;
			}
		}
		public System.Collections.Generic.Dictionary<string, long> cost_material_count
		{
			get
			{
				return this._cost_material_count;
			}
			set
			{
				this._cost_material_count = value;
			}
		}
		public long crafting_start_time
		{
			get
			{
				return this._crafting_start_time;
			}
			set
			{
				this._crafting_start_time = value;
			}
		}
		public long crafting_finish_time
		{
			get
			{
				return this._crafting_finish_time;
			}
			set
			{
				this._crafting_finish_time = value;
			}
		}
		public System.Nullable<long> seconds_rushed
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
		public System.Collections.Generic.Dictionary<string, float> crafting_boosts
		{
			get
			{
				return this._crafting_boosts;
			}
			set
			{
				this._crafting_boosts = value;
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
		/// Returns the field at a schema position, boxing value types on the way out. For example,
		/// Get(17) returns crafting_iid as a boxed long. Get(20) returns null when
		/// equipment_lord_level has no value, because a Nullable with no value boxes to null. Any
		/// index outside 0 to 45 reaches the default case.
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
			case 17: return this.crafting_iid;
			case 18: return this.recipe_defname;
			case 19: return this.equipment_slot;
			// Positions 20 through 26 are the nullable-long and nullable-string union fields, so a
			// caller must expect null objects from these positions.
			case 20: return this.equipment_lord_level;
			case 21: return this.forge_building_iid;
			case 22: return this.base_equipment_iid;
			case 23: return this.base_equipment_defname;
			case 24: return this.base_equipment_quality;
			case 25: return this.cost_curr_steel;
			case 26: return this.cost_curr_steel_paid;
			// Positions 27, 28, 32, 38 and 45 return the dictionary instances themselves. Whatever
			// the caller does to the returned map changes this record.
			case 27: return this.cost_material_quality;
			case 28: return this.cost_material_count;
			case 29: return this.crafting_start_time;
			case 30: return this.crafting_finish_time;
			case 31: return this.seconds_rushed;
			case 32: return this.crafting_boosts;
			case 33: return this.cost_curr_food;
			case 34: return this.cost_curr_wood;
			case 35: return this.cost_curr_stone;
			case 36: return this.cost_curr_iron;
			case 37: return this.cost_curr_gold;
			case 38: return this.cost_item;
			case 39: return this.paid_curr_food;
			case 40: return this.paid_curr_wood;
			case 41: return this.paid_curr_stone;
			case 42: return this.paid_curr_iron;
			case 43: return this.paid_curr_freegold;
			case 44: return this.paid_curr_paidgold;
			case 45: return this.paid_item;
			// Any position outside the switch throws, with the index in the message. For example,
			// Get(46) gives "Bad index 46 in Get()".
			default: throw new global::Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Sets a field by schema position by casting the object to that field's exact type.
		/// Unboxing needs the exact boxed type, so Put(1, 5) with a boxed int throws
		/// InvalidCastException, while Put(1, 5L) works. A null object fails at the non-nullable
		/// value-type positions. It is accepted at the string and Nullable positions, where it sets
		/// the null branch.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0: this.user_id = (System.String)fieldValue; break;
			// The direct Int64 unbox throws NullReferenceException on a null object and
			// InvalidCastException on any other boxed numeric type.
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
			case 17: this.crafting_iid = (System.Int64)fieldValue; break;
			case 18: this.recipe_defname = (System.String)fieldValue; break;
			case 19: this.equipment_slot = (System.String)fieldValue; break;
			// Casting to Nullable<Int64> accepts either null or a boxed long. Null leaves the
			// field with no value.
			case 20: this.equipment_lord_level = (System.Nullable<System.Int64>)fieldValue; break;
			case 21: this.forge_building_iid = (System.Nullable<System.Int64>)fieldValue; break;
			case 22: this.base_equipment_iid = (System.Nullable<System.Int64>)fieldValue; break;
			case 23: this.base_equipment_defname = (System.String)fieldValue; break;
			case 24: this.base_equipment_quality = (System.Nullable<System.Int64>)fieldValue; break;
			case 25: this.cost_curr_steel = (System.Nullable<System.Int64>)fieldValue; break;
			case 26: this.cost_curr_steel_paid = (System.Nullable<System.Int64>)fieldValue; break;
			// The cast targets the concrete Dictionary type with these exact type arguments. Any
			// other IDictionary implementation, or a Dictionary<string, int> here, throws
			// InvalidCastException. The record keeps the instance it receives rather than copying
			// it.
			case 27: this.cost_material_quality = (System.Collections.Generic.Dictionary<string, long>)fieldValue; break;
			case 28: this.cost_material_count = (System.Collections.Generic.Dictionary<string, long>)fieldValue; break;
			case 29: this.crafting_start_time = (System.Int64)fieldValue; break;
			case 30: this.crafting_finish_time = (System.Int64)fieldValue; break;
			case 31: this.seconds_rushed = (System.Nullable<System.Int64>)fieldValue; break;
			case 32: this.crafting_boosts = (System.Collections.Generic.Dictionary<string, float>)fieldValue; break;
			case 33: this.cost_curr_food = (System.Int32)fieldValue; break;
			case 34: this.cost_curr_wood = (System.Int32)fieldValue; break;
			case 35: this.cost_curr_stone = (System.Int32)fieldValue; break;
			case 36: this.cost_curr_iron = (System.Int32)fieldValue; break;
			case 37: this.cost_curr_gold = (System.Int32)fieldValue; break;
			case 38: this.cost_item = (System.Collections.Generic.Dictionary<string, int>)fieldValue; break;
			case 39: this.paid_curr_food = (System.Int32)fieldValue; break;
			case 40: this.paid_curr_wood = (System.Int32)fieldValue; break;
			case 41: this.paid_curr_stone = (System.Int32)fieldValue; break;
			case 42: this.paid_curr_iron = (System.Int32)fieldValue; break;
			case 43: this.paid_curr_freegold = (System.Int32)fieldValue; break;
			case 44: this.paid_curr_paidgold = (System.Int32)fieldValue; break;
			case 45: this.paid_item = (System.Collections.Generic.Dictionary<string, int>)fieldValue; break;
			// The default case mirrors Get, so Put and Get reject the same positions.
			default: throw new global::Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		/// <summary>
		/// Builds a multi-line text dump for diagnostics, not an encoding of the record. It starts
		/// with the shared common-field text, then writes the crafting fields in about schema
		/// order, and ends with the shared cost text.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Passes this record as its common-data interface, so the helper's text comes before
			// everything added here.
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			// Most lines use the "name=[value]" pattern. A few, such as recipe_defname, put the
			// name and the value on separate lines.
			sb.AppendFormat("crafting_iid=[{0}]\n", this.crafting_iid);
			sb.AppendFormat("recipe_defname\n{0}\n", this.recipe_defname);
			sb.AppendFormat("equipment_slot\n{0}\n", this.equipment_slot);
			// AppendFormat turns a null argument into an empty string. An equipment_lord_level
			// with no value therefore prints as "equipment_lord_level=[]".
			sb.AppendFormat("equipment_lord_level=[{0}]\n", this.equipment_lord_level);
			sb.AppendFormat("forge_building_iid\n{0}\n", this.forge_building_iid);
			sb.AppendFormat("base_equipment_iid=[{0}]\n", this.base_equipment_iid);
			sb.AppendFormat("base_equipment_defname=[{0}]\n", this.base_equipment_defname);
			sb.AppendFormat("base_equipment_quality=[{0}]\n", this.base_equipment_quality);
			sb.AppendFormat("cost_curr_steel=[{0}]\n", this.cost_curr_steel);
			sb.AppendFormat("cost_curr_steel_paid=[{0}]\n", this.cost_curr_steel_paid);
			// Map fields are passed through DictionaryExtensions.Stringify rather than formatted
			// directly, since formatting a Dictionary through AppendFormat would give only its
			// type name.
			sb.AppendFormat("cost_material_quality=[{0}]\n", GameShared.DictionaryExtensions.Stringify(cost_material_quality));
			sb.AppendFormat("cost_material_count=[{0}]\n", GameShared.DictionaryExtensions.Stringify(cost_material_count));
			sb.AppendFormat("crafting_start_time=[{0}]\n", this.crafting_start_time);
			sb.AppendFormat("crafting_finish_time=[{0}]\n", this.crafting_finish_time);
			// When seconds_rushed has no value, this line prints as "seconds_rushed=[]".
			sb.AppendFormat("seconds_rushed=[{0}]\n", this.seconds_rushed);
			sb.AppendFormat("crafting_boosts=[{0}]\n", GameShared.DictionaryExtensions.Stringify(crafting_boosts));
			// Among the paid_ and cost_curr_ int fields, this method writes only
			// paid_curr_paidgold directly. The rest appear only if the helper below writes them.
			sb.AppendFormat("paid_curr_paidgold=[{0}]\n", this.paid_curr_paidgold);
			// Passes this record through its IAnalyticCost interface. That is only possible
			// because CraftGearStart implements it, and the text is appended after all the
			// crafting-specific lines.
			sb.Append(AnalyticEventUtils.CommonCostDataToString(this));
			return sb.ToString();
		}
	}
}
namespace GameClient
{
	/// <summary>
	/// Resource-harvest event record. It carries the same seventeen common fields, then the
	/// building's identity, level and slot, and the amount of each resource harvested. It does not
	/// implement IAnalyticCost, so its ToString uses only the common-data helper.
	/// </summary>
	public class CurrencyHarvest : global::Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once per type and shared by every CurrencyHarvest. The fields array runs from
		/// position 0, user_id, to position 25, harvested_gold, for 26 fields in all, and Get and
		/// Put must follow this order.
		/// </summary>
		public static global::Avro.Schema _SCHEMA = global::Avro.Schema.Parse(@"{""type"":""record"",""name"":""CurrencyHarvest"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""building_iid"",""type"":""string""},{""name"":""building_def"",""type"":""string""},{""name"":""building_level"",""type"":""long""},{""name"":""building_slot"",""type"":""int""},{""name"":""harvested_wood"",""type"":""int""},{""name"":""harvested_food"",""type"":""int""},{""name"":""harvested_iron"",""type"":""int""},{""name"":""harvested_stone"",""type"":""int""},{""name"":""harvested_gold"",""type"":""int""}]}");
		/// <summary>
		/// The common-block fields repeat CraftGearStart's names, types and positions 0 to 16. A
		/// change to one record's common block must be made in the other as well, or the shared
		/// helpers and the two schemas would no longer agree.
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
		/// building_iid is a string here, while CraftGearStart holds its instance ids as longs. Put
		/// at position 17 must therefore be given a string.
		/// </summary>
		private string _building_iid;
		private string _building_def;
		/// <summary>
		/// building_level is a long while building_slot is an int, as the schema declares. Put(19,
		/// ...) needs a boxed long and Put(20, ...) a boxed int.
		/// </summary>
		private long _building_level;
		private int _building_slot;
		/// <summary>
		/// Harvest amounts are plain ints with no null branch. Get always returns a boxed int for
		/// positions 21 to 25, and Put rejects null there.
		/// </summary>
		private int _harvested_wood;
		private int _harvested_food;
		private int _harvested_iron;
		private int _harvested_stone;
		private int _harvested_gold;
		/// <summary>
		/// Returns the shared static schema for every instance, as in CraftGearStart.
		/// </summary>
		public virtual global::Avro.Schema Schema
		{
			get
			{
				return CurrencyHarvest._SCHEMA;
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
		public string building_iid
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
		public long building_level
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
		public int building_slot
		{
			get
			{
				return this._building_slot;
			}
			set
			{
				this._building_slot = value;
			}
		}
		public int harvested_wood
		{
			get
			{
				return this._harvested_wood;
			}
			set
			{
				this._harvested_wood = value;
			}
		}
		public int harvested_food
		{
			get
			{
				return this._harvested_food;
			}
			set
			{
				this._harvested_food = value;
			}
		}
		public int harvested_iron
		{
			get
			{
				return this._harvested_iron;
			}
			set
			{
				this._harvested_iron = value;
			}
		}
		public int harvested_stone
		{
			get
			{
				return this._harvested_stone;
			}
			set
			{
				this._harvested_stone = value;
			}
		}
		public int harvested_gold
		{
			get
			{
				return this._harvested_gold;
			}
			set
			{
				this._harvested_gold = value;
			}
		}
		/// <summary>
		/// Same positional lookup as CraftGearStart, over 26 positions. For example, Get(19)
		/// returns building_level as a boxed long, and Get(26) or any negative index throws.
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
			// Position 17 is building_iid in this record but crafting_iid in CraftGearStart, so a
			// position is only meaningful together with its record's schema.
			case 17: return this.building_iid;
			case 18: return this.building_def;
			case 19: return this.building_level;
			case 20: return this.building_slot;
			case 21: return this.harvested_wood;
			case 22: return this.harvested_food;
			case 23: return this.harvested_iron;
			case 24: return this.harvested_stone;
			case 25: return this.harvested_gold;
			// Rejects positions above 25 in the same way CraftGearStart rejects positions above
			// 45.
			default: throw new global::Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Sets fields by position with exact-type casts. The strings at positions 0, 10, 11, 13 to
		/// 18 accept null. The value-type positions throw on null or on a boxed value of another
		/// numeric type, so Put(21, 10L) throws because position 21 needs an int.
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
			// building_iid and building_def take strings, so a null object leaves them null even
			// though the schema types them as non-union strings.
			case 17: this.building_iid = (System.String)fieldValue; break;
			case 18: this.building_def = (System.String)fieldValue; break;
			// The Int64 unbox needs a boxed long. A boxed int from a caller throws
			// InvalidCastException here.
			case 19: this.building_level = (System.Int64)fieldValue; break;
			case 20: this.building_slot = (System.Int32)fieldValue; break;
			case 21: this.harvested_wood = (System.Int32)fieldValue; break;
			case 22: this.harvested_food = (System.Int32)fieldValue; break;
			case 23: this.harvested_iron = (System.Int32)fieldValue; break;
			case 24: this.harvested_stone = (System.Int32)fieldValue; break;
			case 25: this.harvested_gold = (System.Int32)fieldValue; break;
			// Any other position throws, with the index and "Put()" in the message.
			default: throw new global::Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		/// <summary>
		/// Writes the common-field text and then each harvest field as "name=[value]" on its own
		/// line, in schema order. With no cost interface, no cost text follows.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// The shared helper receives this record through ICommonEventData and writes the
			// common block first.
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			sb.AppendFormat("building_iid=[{0}]\n", this.building_iid);
			sb.AppendFormat("building_def=[{0}]\n", this.building_def);
			sb.AppendFormat("building_level=[{0}]\n", this.building_level);
			sb.AppendFormat("building_slot=[{0}]\n", this.building_slot);
			sb.AppendFormat("harvested_wood=[{0}]\n", this.harvested_wood);
			sb.AppendFormat("harvested_food=[{0}]\n", this.harvested_food);
			sb.AppendFormat("harvested_iron=[{0}]\n", this.harvested_iron);
			sb.AppendFormat("harvested_stone=[{0}]\n", this.harvested_stone);
			// Returns the combined text. Building it in a StringBuilder keeps the ten appends from
			// creating a new string at each step.
			sb.AppendFormat("harvested_gold=[{0}]\n", this.harvested_gold);
			return sb.ToString();
		}
	}
}
